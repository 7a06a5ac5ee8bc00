/*
 * Exception types that name failures in REST requests, settings, the ICIP dialog and configuration
 * data. They add no fields beyond the message, so the type name is what tells failures apart.
 * Telemetry.RecordException logs that name with the message. TelemetryRequestInitiator lists the
 * same two initiators, Ui and IntegrationBridge, that RecordException writes into the log.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public enum TelemetryRequestInitiator
    {
        Ui,
        IntegrationBridge
    }

    /// <summary>
    /// An exception that is recorded through Telemetry rather than thrown
    /// </summary>
    public abstract class TelemetryException : Exception
    {
        /// <summary>
        /// A null message makes Exception supply its default message text.
        /// </summary>
        protected TelemetryException(string message = null) : base(message)
        {
        }
    }

    /// <summary>
    /// The Rest types cover problems in a REST request: invalid data, and the missing id, language,
    /// country, page index, page size or data.
    /// </summary>
    public class RestInvalidDataException : TelemetryException
    {
        public RestInvalidDataException(string message) : base(message)
        {
        }
    }

    public class RestNoIdException : TelemetryException
    {
        public RestNoIdException(string message) : base(message)
        {
        }
    }

    public class RestNoLanguageException : TelemetryException
    {
        public RestNoLanguageException(string message) : base(message)
        {
        }
    }

    public class RestNoCountryException : TelemetryException
    {
        public RestNoCountryException(string message) : base(message)
        {
        }
    }

    public class RestNoPageIndexException : TelemetryException
    {
        public RestNoPageIndexException(string message) : base(message)
        {
        }
    }

    public class RestNoPageSizeException : TelemetryException
    {
        public RestNoPageSizeException(string message) : base(message)
        {
        }
    }

    public class RestNoDataException : TelemetryException
    {
        public RestNoDataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Covers a method that is not supported, followed by a method that failed while running.
    /// </summary>
    public class RestUnsupportedMethodException : TelemetryException
    {
        public RestUnsupportedMethodException(string message) : base(message)
        {
        }
    }

    public class RestMethodFailedException : TelemetryException
    {
        public RestMethodFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The Settings types cover missing flags, wrong value types, failed writes and a folder that
    /// failed to open, matching SettingsErrorCode members of similar names.
    /// </summary>
    public class SettingsNoFlagException : TelemetryException
    {
        public SettingsNoFlagException(string message) : base(message)
        {
        }
    }

    public class SettingsWrongTypeException : TelemetryException
    {
        public SettingsWrongTypeException(string message) : base(message)
        {
        }
    }

    public class SettingsSetFailedException : TelemetryException
    {
        public SettingsSetFailedException(string message) : base(message)
        {
        }
    }

    public class SettingsOpenFolderFailedException : TelemetryException
    {
        public SettingsOpenFolderFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Pairs with SettingsErrorCode.OpenIcipFailedError.
    /// </summary>
    public class IcipOpenDialogFailedException : TelemetryException
    {
        public IcipOpenDialogFailedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when no version can be taken from the configuration data.
    /// </summary>
    public class NoVersionFromConfigurationDataException : TelemetryException
    {
        public NoVersionFromConfigurationDataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Has no message argument, so the base's default message is used.
    /// </summary>
    public class SettingsFolderPathNullOrEmptyException : TelemetryException
    {
    }

    /// <summary>
    /// Also built without a message; the type name alone describes the failure.
    /// </summary>
    public class IcipNotInstalledException : TelemetryException
    {
    }
}
