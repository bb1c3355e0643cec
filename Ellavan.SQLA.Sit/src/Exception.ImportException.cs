/*
 * Turns an exception raised during import into an ImportError with a localized message and keeps
 * the exception attached. Convert picks a converter by runtime type, and each converter chooses a
 * format string from the exception's own fields and the session configuration. A zero session uses
 * one family of formats. Any other session uses a parallel family whose first argument is usually
 * the session time converted to local time. Messages are formatted with the current culture, and
 * an exception of any unlisted type falls back to its Message text.
 */
using System;
using System.Globalization;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Properties;
using Ellavan.SQLA.Sit.Upload.Importer.ServerInstance;

internal sealed class ImportErrorMapper : ErrorMapperBase
{
    #region Constructors and Private members stuff

    /// <summary>
    /// Every converter reads this: IsZeroSession chooses between the two format families, and
    /// SessionDateTime supplies the time for the non-zero ones.
    /// </summary>
    protected readonly ImportSessionConfiguration SessionConfiguration;
    
    public ImportErrorMapper(ImportSessionConfiguration sessionConfiguration)
    {
        this.SessionConfiguration = sessionConfiguration;
    }

    #endregion
    
    /// <summary>
    /// The checks run in a fixed order and the first matching type wins. An exception that matches
    /// more than one of these types is handled by the earliest check, so reordering the checks can
    /// change the message.
    /// </summary>
    public ImportError Convert(object context, string dependent, SeverityLevel severityLevel, Exception exception)
    {
        if (exception is SnapshotSchemaViolationException)
        {
            return ConvertSnapshotSchemaViolationException((SnapshotSchemaViolationException) exception);
        }
        if (exception is SiteCollectionImportException)
        {
            return ConvertSiteCollectionImportException((SiteCollectionImportException) exception);
        }
        if (exception is MissingParentException)
        {
            return ConvertMissingParentException((MissingParentException) exception);
        }
        if (exception is ObjectReferenceException)
        {
            return ConvertObjectReferenceException((ObjectReferenceException) exception);
        }
        if (exception is PermissionKey)
        {
            return ConvertPermissionKeyException((PermissionKey) exception);
        }
        if (exception is ImportRecordException)
        {
            return ConvertImportRecordException((ImportRecordException) exception);
        }
        if (exception is StoreException)
        {
            return ConvertStoreException((StoreException) exception);
        }
        if (exception is ImportMessageException)
        {
            return ConvertImportMessageException((ImportMessageException) exception);
        }

        // Anything not matched above, including a plain Exception, is formatted from its Message
        // alone.
        return ConvertOthers(exception);
    }

    /// <summary>
    /// A site-collection-level violation names the site collection URL. A farm-level one uses the
    /// fixed farm-level resources with no URL. In each case the historical variant adds the local
    /// session time as the first format argument.
    /// </summary>
    private ImportError ConvertSnapshotSchemaViolationException(SnapshotSchemaViolationException exception)
    {
        string message;

        // IsScLevel separates site-collection-level from farm-level violations before the session
        // is checked.
        if (exception.IsScLevel)
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    ResourceStrings.GetMessage5(),
                    exception.SiteCollectionUrl);
            }
            else
            {
                message =
                    string.Format(CultureInfo.CurrentCulture,
                        ResourceStrings.GetMessage1(),
                        this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.SiteCollectionUrl);
            }
        }
        else
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                // The latest farm-level message is used as it stands, without string.Format, so it
                // takes no arguments.
                message = Resources.LatestSnapshotInconsistencyAtFarmLevel;
            }
            else
            {
                message =
                    string.Format(CultureInfo.CurrentCulture, Resources.HistoricalSnapshotInconsistencyAtFarmLevel,
                        this.SessionConfiguration.SessionDateTime.ToLocalTime());
            }
        }

        return new ImportError(message, exception);
    }

    /// <summary>
    /// The URL and the exception's own Message always appear. In a non-zero session the local
    /// session time sits between them as argument 1, not argument 0.
    /// </summary>
    private ImportError ConvertSiteCollectionImportException(SiteCollectionImportException exception)
    {
        string message;
        if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetMessage4(),
                exception.SiteCollectionUrl, exception.Message);
        }
        else
        {
            message = string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetMessage3(),
                exception.SiteCollectionUrl, this.SessionConfiguration.SessionDateTime.ToLocalTime(),
                exception.Message);
        }

        return new ImportError(message, exception);
    }

    /// <summary>
    /// Names the site collection URL. The historical form puts the local session time first and the
    /// URL second.
    /// </summary>
    private ImportError ConvertMissingParentException(MissingParentException exception)
    {
        string message;
        if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(
                CultureInfo.CurrentCulture,
                ResourceStrings.GetMessage6(),
                exception.SiteCollectionUrl);
        }
        else
        {
            message = string.Format(
                CultureInfo.CurrentCulture,
                ResourceStrings.GetMessage2(),
                this.SessionConfiguration.SessionDateTime.ToLocalTime(),
                exception.SiteCollectionUrl);
        }

        return new ImportError(message, exception);
    }
    
    /// <summary>
    /// Chooses among six formats by three tests: whether a reference is present, whether the
    /// session is zero, and whether the reference equals the detail. When reference and detail are
    /// equal, the detail is left out so the same text is not passed twice. For example, reference
    /// "x" with detail "x" in a zero session gives the two-argument format of reference and
    /// category.
    /// </summary>
    private ImportError ConvertStoreException(StoreException exception)
    {
        string message;
        // Null and empty references are treated alike. Either one skips the equality test, and
        // then only category and detail are formatted.
        if (!string.IsNullOrEmpty(exception.GetReference()))
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                if (exception.GetReference() == exception.GetDetail())
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages2.LocalizedTextSix(), exception.GetReference(), exception.GetCategory());
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages2.LocalizedTextThree(), exception.GetReference(), exception.GetCategory(), exception.GetDetail());
                }
            }
            else
            {
                if (exception.GetReference() == exception.GetDetail())
                {
                    message = string.Format(CultureInfo.CurrentCulture,
                        LocalizedMessages2.LocalizedTextFive(),
                        this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetReference(), exception.GetCategory());
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture,
                        LocalizedMessages2.LocalizedTextOne(),
                        this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetReference(), exception.GetCategory(),
                        exception.GetDetail());
                }
            }
        }
        else
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages2.LocalizedTextFour(), exception.GetCategory(), exception.GetDetail());
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedMessages2.LocalizedTextTwo(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetCategory(), exception.GetDetail());
            }
        }

        return new ImportError(message, exception);
    }

    /// <summary>
    /// The detail text is the only exception field used, and the historical format adds the local
    /// session time in front of it.
    /// </summary>
    private ImportError ConvertImportMessageException(ImportMessageException exception)
    {
        string message;

        if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(CultureInfo.CurrentCulture, LocalizedLabels.GetLocalizedText2(),
                exception.GetDetailText());
        }
        else
        {
            message = string.Format(CultureInfo.CurrentCulture, LocalizedLabels.GetLocalizedText1(),
                this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetDetailText());
        }

        return new ImportError(message, exception);
    }
    
    /// <summary>
    /// Builds the message from scope, identity and current scope, using ten formats in all. The
    /// special case is tested before the scope comparison and always uses the LocalizedLabels2
    /// formats, which never include the current scope. When the scope equals the current scope, the
    /// current scope is omitted. For example, scope "A" with current scope "A" in a zero session
    /// gives the format with scope and identity only.
    /// </summary>
    private ImportError ConvertImportRecordException(ImportRecordException exception)
    {
        string message;
        if (!string.IsNullOrEmpty(exception.GetScope()))
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                if (exception.IsSpecialCase())
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedLabels2.LocalizedLabelThree(), exception.GetScope(), exception.GetIdentity());
                }
                else if (exception.GetScope() == exception.GetCurrentScope())
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages.GetLocalizedText6(), exception.GetScope(), exception.GetIdentity());
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages.GetLocalizedText3(), exception.GetScope(), exception.GetIdentity(), exception.GetCurrentScope());
                }
            }
            else if (exception.IsSpecialCase())
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedLabels2.LocalizedLabelOne(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetScope(), exception.GetIdentity());
            }
            else if (exception.GetScope() == exception.GetCurrentScope())
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedMessages.GetLocalizedText5(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetScope(), exception.GetIdentity());
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedMessages.GetLocalizedText1(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetScope(), exception.GetIdentity(),
                    exception.GetCurrentScope());
            }
        }
        else
        {
            // With no scope, identity is always formatted, plus the current scope unless the
            // special case applies.
            if (this.SessionConfiguration.IsZeroSession)
            {
                if (exception.IsSpecialCase())
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedLabels2.LocalizedLabelFour(), exception.GetIdentity());
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture, LocalizedMessages.GetLocalizedText4(), exception.GetIdentity(), exception.GetCurrentScope());
                }
            }
            else if (exception.IsSpecialCase())
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedLabels2.LocalizedLabelTwo(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetIdentity());
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture,
                    LocalizedMessages.GetLocalizedText2(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetIdentity(), exception.GetCurrentScope());
            }
        }

        return new ImportError(message, exception);
    }

    /// <summary>
    /// Always includes the error code. A non-empty error message is added ahead of it, and a
    /// non-zero session puts the local session time first. Null and empty messages are treated the
    /// same.
    /// </summary>
    private ImportError ConvertPermissionKeyException(PermissionKey exception)
    {
        string message;

        if (!string.IsNullOrEmpty(exception.GetErrorMessage()))
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                message = string.Format(CultureInfo.CurrentCulture, ImportMessages.KeyErrorWithMessage,
                    exception.GetErrorMessage(), exception.GetErrorCode());
            }
            else
            {
                message = string.Format(CultureInfo.CurrentCulture, ImportMessages.HistoricalKeyErrorWithMessage,
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetErrorMessage(), exception.GetErrorCode());
            }
        }
        else if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(CultureInfo.CurrentCulture, ImportMessages.KeyError,
                exception.GetErrorCode());
        }
        else
        {
            message = string.Format(CultureInfo.CurrentCulture, ImportMessages.HistoricalKeyError,
                this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.GetErrorCode());
        }

        return new ImportError(message, exception);
    }
    
    /// <summary>
    /// Every form names the object and then the types of the second and the first object ids, in
    /// that order. A non-empty third text is placed before the name, and a non-zero session puts
    /// the local session time first.
    /// </summary>
    private ImportError ConvertObjectReferenceException(ObjectReferenceException exception)
    {
        string message;

        if (!string.IsNullOrEmpty(exception.GetThirdText()))
        {
            if (this.SessionConfiguration.IsZeroSession)
            {
                message = string.Format(
                    CultureInfo.CurrentCulture,
                    LocalizedMessages3.GetThirdMessage(),
                    exception.GetThirdText(),
                    GetObjectName(exception), exception.GetSecondObjectId().Type, exception.GetFirstObjectId().Type);
            }
            else
            {
                message = string.Format(
                    CultureInfo.CurrentCulture,
                    LocalizedMessages3.GetFirstMessage(),
                    this.SessionConfiguration.SessionDateTime.ToLocalTime(),
                    exception.GetThirdText(),
                    GetObjectName(exception), exception.GetSecondObjectId().Type, exception.GetFirstObjectId().Type);
            }
        }
        else if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(
                CultureInfo.CurrentCulture,
                LocalizedMessages3.GetFourthMessage(),
                GetObjectName(exception), exception.GetSecondObjectId().Type, exception.GetFirstObjectId().Type);
        }
        else
        {
            message = string.Format(
                CultureInfo.CurrentCulture,
                LocalizedMessages3.GetSecondMessage(),
                this.SessionConfiguration.SessionDateTime.ToLocalTime(),
                GetObjectName(exception), exception.GetSecondObjectId().Type, exception.GetFirstObjectId().Type);
        }

        return new ImportError(message, exception);
    }

    /// <summary>
    /// Falls back in order from the second text to the first text to the formatted first object id,
    /// treating null and empty alike. For example, an empty second text with first text "T1" gives
    /// "T1".
    /// </summary>
    private static string GetObjectName(ObjectReferenceException exception)
    {
        var objectName = exception.GetSecondText();
        if (string.IsNullOrEmpty(objectName))
        {
            objectName = exception.GetFirstText();
        }
        if (string.IsNullOrEmpty(objectName))
        {
            objectName = ImportTypes.FormatObjectId(exception.GetFirstObjectId());
        }

        return objectName;
    }
    
    /// <summary>
    /// The raw exception Message is embedded, with the local session time placed first for non-zero
    /// sessions.
    /// </summary>
    private ImportError ConvertOthers(Exception exception)
    {
        string message;
        if (this.SessionConfiguration.IsZeroSession)
        {
            message = string.Format(CultureInfo.CurrentCulture, Resources.ImportLatestError,
                exception.Message);
        }
        else
        {
            message = string.Format(CultureInfo.CurrentCulture, Resources.ImportHistoricalError,
                this.SessionConfiguration.SessionDateTime.ToLocalTime(), exception.Message);
        }

        return new ImportError(message, exception);
    }
}
