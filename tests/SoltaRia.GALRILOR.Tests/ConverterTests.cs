using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class ConverterTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WebBookFillsEmptyFieldsOrReplacesThemAndSkipsFieldsNotTransferred(bool missingOnly)
        {
            ApplicationController.Container = TestContainer.Create();
            var settings = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            settings.IsUpdateMissingData = missingOnly;
            settings.IsTitleTransfer = settings.IsPagesTransfer = settings.IsDescriptionTransfer = true;
            settings.IsFormatTransfer = false;
            var book = new Book { Title = "Old title", Format = "Paperback" };
            var web = new WebBook { Title = "Dune", NumberOfPagesString = "412 pages", Description = "<p>A desert planet</p>", Format = "Hardcover" };

            new WebBookConverter().Convert(web, book);

            Assert.Equal(missingOnly ? "Old title" : "Dune", book.Title);
            Assert.Equal(412, book.Pages);
            Assert.Equal("A desert planet", RtfConverter.ConvertRtFtoText(book.Description));
            Assert.Equal("Paperback", book.Format);
        }
    }
}
