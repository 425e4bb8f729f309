using System;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// The library, the transfer settings and the book checks a converter of found book data works
    /// with, taken from the container when first used.
    /// </summary>
    public abstract class BaseBookConverter
    {
        private readonly Lazy<IEntityService> entityService = new Lazy<IEntityService>(() => ApplicationController.Container.GetExportedValue<IEntityService>());
        private readonly Lazy<IUserSettingsService> settingsService = new Lazy<IUserSettingsService>(() => ApplicationController.Container.GetExportedValue<IUserSettingsService>());
        private readonly Lazy<BookController> bookController = new Lazy<BookController>(() => ApplicationController.Container.GetExportedValue<BookController>());

        protected IEntityService EntityService
        {
            get { return entityService.Value; }
        }

        protected IUserSettingsService SettingsService
        {
            get { return settingsService.Value; }
        }

        protected BookController BookController
        {
            get { return bookController.Value; }
        }
    }
}
