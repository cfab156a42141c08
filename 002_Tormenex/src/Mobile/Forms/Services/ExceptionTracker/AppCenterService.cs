/*
 * Reports handled exceptions to App Center's Crashes service, with call-site details attached.
 * Initialize builds the platform secret string, starts App Center with Crashes enabled and then
 * sets the SDK log level. The three shorter TrackException overloads pass their arguments along
 * until they reach the overload that takes an identifier. That overload builds a property
 * dictionary and hands it, with the exception, to Crashes.TrackError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace Tormenex.Mobile.Forms.Services.ExceptionTracker
{
    public class AppCenterService : IExceptionTracker
    {
        public void Initialize(string androidSecret = null, string iOSSecret = null, LogLevel logLevel = LogLevel.Verbose)
        {
            // Secret format: with both secrets set the result is "android=A;ios=I", with only one
            // it is just that pair, and with neither an empty string is passed to Start.
            var secret = "";

            if (!string.IsNullOrWhiteSpace(androidSecret))
            {
                secret = $"android={androidSecret}";
            }

            if (!string.IsNullOrWhiteSpace(iOSSecret))
            {
                // The semicolon is added only when an Android pair is already present, so an
                // iOS-only secret has no leading separator.
                if (!string.IsNullOrWhiteSpace(secret))
                {
                    secret += $";ios={iOSSecret}";
                }
                else
                {
                    secret = $"ios={iOSSecret}";
                }
            }

            AppCenter.Start(secret,
                typeof(Crashes));

            AppCenter.LogLevel = logLevel;
        }

        public void TrackException(Exception ex, [CallerLineNumber] long lineNumber = 0,
            [CallerMemberName] string memberName = "")
        {
            // The cast selects the Type overload, so no MemberType property is recorded for calls
            // that give no caller.
            TrackException(ex, (Type)null, lineNumber, memberName);
        }

        public void TrackException(Exception ex, object caller, [CallerLineNumber] long lineNumber = 0,
            [CallerMemberName] string memberName = "")
        {
            // GetType records the runtime type of the passed object, so a derived instance is
            // reported under the derived type.
            TrackException(ex, caller.GetType(), lineNumber, memberName);
        }

        public void TrackException(Exception ex, Type caller, [CallerLineNumber] long lineNumber = 0,
            [CallerMemberName] string memberName = "")
        {
            // The exception's full type name becomes the identifier. Each forwarding call passes
            // lineNumber and memberName explicitly, so the values captured at the outermost call
            // site are kept rather than this method's own.
            TrackException(ex.GetType().ToString(), ex, caller, lineNumber, memberName);
        }

        public void TrackException(string identifier, Exception ex, Type caller = null,
            [CallerLineNumber] long lineNumber = 0,
            [CallerMemberName] string memberName = "")
        {
            // LineNumber is sent as a decimal string, for example "42". Message and Source come
            // straight from the exception.
            var properties = new Dictionary<string, string>
            {
                {"Message", ex.Message},
                {"LineNumber", lineNumber.ToString()},
                {"MemberName", memberName},
                {"Source", ex.Source}
            };

            // MemberType is added only when a caller type is known, which happens through the Type
            // overload or the object overload.
            if (caller != null)
            {
                properties.Add("MemberType", caller.ToString());
            }

            Crashes.TrackError(ex, properties);
        }
    }
}
