/*
 * Base class that keeps a logger and the application settings as protected fields, stored as
 * given, for derived services to use.
 */
using IXTEREN.ApiCommons.Models.Configuration;
using Microsoft.Extensions.Logging;

namespace IXTEREN.ApiCommons.Services
{
    public class BaseService
    {
        protected readonly ILogger<BaseService> _logger;
        protected readonly IAppSettings _appSettings;

        public BaseService(ILogger<BaseService> logger,
                           IAppSettings appSettings)
        {
            _appSettings = appSettings;
            _logger = logger;
        }
    }
}
