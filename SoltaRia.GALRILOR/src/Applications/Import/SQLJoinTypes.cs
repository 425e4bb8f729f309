namespace SoltaRia.GALRILOR.Applications.Import;

/// <summary>
/// Specifies SQL JOIN types for database queries.
/// </summary>
public enum SQLJoinTypes
{
    /// <summary>
    /// INNER JOIN - returns records that have matching values in both tables.
    /// </summary>
    INNER_JOIN = 1,
    
    /// <summary>
    /// LEFT JOIN - returns all records from the left table and matched records from the right table.
    /// </summary>
    LEFT_JOIN = 2,
    
    /// <summary>
    /// RIGHT JOIN - returns all records from the right table and matched records from the left table.
    /// </summary>
    RIGHT_JOIN = 3,
    
    /// <summary>
    /// FULL JOIN - returns all records when there is a match in either left or right table.
    /// </summary>
    FULL_JOIN = 4,
    
    /// <summary>
    /// CROSS JOIN - returns the Cartesian product of the two tables.
    /// </summary>
    CROSS_JOIN = 5
}
