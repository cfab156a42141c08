/*
 * Holds the current team player's sign-in and raises PropertyChanged when it changes. Authenticate
 * parses the data as JSON, and Logout clears it back to null.
 */
using System.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;

public class TeamPlayerAuthentication : INotifyPropertyChanged
{
    private TeamPlayerAuthInfo authInfo;

    public event PropertyChangedEventHandler PropertyChanged;

    public TeamPlayerAuthInfo AuthInfo
    {
        get => authInfo;
        set
        {
            // TeamPlayerAuthInfo defines no Equals here, so the comparison is by reference and
            // every newly parsed object raises a change.
            if (Equals(authInfo, value))
            {
                return;
            }

            authInfo = value;
            OnPropertyChanged(nameof(AuthInfo));
        }
    }

    public Task<bool> Authenticate(string data)
    {
        try
        {
            var parsedAuthInfo = JsonConvert.DeserializeObject<TeamPlayerAuthInfo>(data);
            // The JSON literal null deserialises to null, so it returns false and leaves the
            // current sign-in untouched.
            if (parsedAuthInfo != null)
            {
                AuthInfo = parsedAuthInfo;
                return Task.FromResult(true);
            }
        }
        catch (Exception e)
        {
            // Malformed JSON lands here; the error is reported and false is returned.
            Crashes.TrackError(e);
        }

        return Task.FromResult(false);
    }

    public Task Logout()
    {
        AuthInfo = null;
        return Task.CompletedTask;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
