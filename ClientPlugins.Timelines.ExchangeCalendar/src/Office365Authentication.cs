/*
 * Gets Office 365 access tokens through MSAL and hands the result, with the serialized token
 * cache, to a shared credentials object. RefreshTokenSilentlyAsync is the main entry: it loads the
 * stored cache bytes, tries a silent token request and falls back to the interactive
 * AuthenticateAsync when MSAL demands user interaction. The two cache callbacks share the
 * MSAL_Cache field, one loading it into the client and one capturing it afterwards.
 */
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
  /// <summary>
  /// Authenticates to Office 365
  /// </summary>
  public class Office365Authentication
  {
    /// <summary>
    /// The shared credentials
    /// </summary>
    private readonly Office365Credentials credentials;
    /// <summary>
    /// Serialized token cache bytes, read from and written back to the shared credentials; null
    /// means there is nothing to load.
    /// </summary>
    private byte[] MSAL_Cache;

    private const string AdalCacheKey = "MsalV3";

    /// <summary>
    /// Constructor
    /// </summary>
    public Office365Authentication(Office365Credentials globalCredentials)
    {
      credentials = globalCredentials;
    }

    /// <summary>
    /// Authenticates asyn
    /// </summary>
    public async Task AuthenticateAsync()
    {
      IPublicClientApplication pca = PublicClientApplicationBuilder.Create("edf1d84a-c250-4df7-bed6-cdfd65e568d4")
                                                           .WithRedirectUri("http://localhost")
                                                           .Build();
      // No before-access hook is set here, so the stored bytes are not loaded into this client,
      // but any change the sign-in makes is serialized into MSAL_Cache.
      pca.UserTokenCache.SetAfterAccess(AfterCacheAccess);

      string[] scopes = new string[] { @"https://outlook.office.com/mail.read" };

      AuthenticationResult result = await pca.AcquireTokenInteractive(scopes).ExecuteAsync();

      credentials.SetGlobalCredentials(result, MSAL_Cache, "");
    }

    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
    {

      try
      {

        // Must run before either branch so BeforeCacheAccess has the stored cache to load.
        MSAL_Cache = credentials.SerializedTokenCache;
        if (shouldAuthenticate)
        {
          await AuthenticateAsync().ConfigureAwait(false);
          return;
        }

        IPublicClientApplication pca = PublicClientApplicationBuilder
          .Create("edf1d84a-c250-4df7-bed6-cdfd65e568d4")
          .WithRedirectUri("http://localhost")
          .Build();
        pca.UserTokenCache.SetBeforeAccess(BeforeCacheAccess);

        var accounts = await pca.GetAccountsAsync().ConfigureAwait(false);
        pca.UserTokenCache.SetAfterAccess(AfterCacheAccess);
        string[] scopes = new string[] { @"https://outlook.office.com/mail.read" };

        // With no cached account, FirstOrDefault gives null and MSAL raises
        // MsalUiRequiredException, which falls through to interactive sign-in.
        AuthenticationResult result = await pca.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();

        credentials.SetGlobalCredentials(result, MSAL_Cache, "");

        return;
      }

      catch (MsalUiRequiredException)
      {
        await AuthenticateAsync().ConfigureAwait(false);
      }
      catch (Exception ex)
      {

        // Any other failure is logged and rethrown to the caller.
        ApplicationLog.WriteError(ex);
        throw;

      }
    }

    private void BeforeCacheAccess(TokenCacheNotificationArgs tokenCacheNotificationArgs)
    {
      if (MSAL_Cache != null)
      {
        try
        {
          // A cache that fails to load as MSAL v3 is retried in the ADAL v3 format; errors are
          // only logged, leaving the client with an empty cache.
          tokenCacheNotificationArgs.TokenCache
                                    .DeserializeMsalV3(MSAL_Cache, false);
        }
        catch (Exception ex)
        {
          ApplicationLog.WriteError(ex);
          try
          {
            tokenCacheNotificationArgs.TokenCache.DeserializeAdalV3(MSAL_Cache);
          }
          catch (Exception ex2)
          {
            ApplicationLog.WriteError(ex2);
          }

        }
      }
    }

    private void AfterCacheAccess(TokenCacheNotificationArgs tokenCacheNotificationArgs)
    {
      // The bytes are reserialized only when MSAL reports a change, so an unchanged cache keeps
      // its previous bytes.
      if (tokenCacheNotificationArgs.HasStateChanged)
      {

        MSAL_Cache = tokenCacheNotificationArgs.TokenCache.SerializeMsalV3();
      }
    }
  }
}
