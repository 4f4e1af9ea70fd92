/*
 * Adds the session's bearer token to each outgoing request and recovers once from a 401. On a 401
 * for an unmarked request it takes a lock shared by all handler instances, exchanges the stored
 * refresh token through IAuthRefreshClient, and saves the returned pair with TokenStore. It then
 * resends a copy of the request with the new token and a retry marker header. A marked request, a
 * missing refresh token, a failed refresh or an empty new token all end with a UI redirect, and
 * the original 401 is returned to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenraVel.Services.Api;
using RenraVel.Models;
using Zalrator.Contracts;
using Zalrator.Contracts.Shared;
using System.Threading;

namespace RenraVel.Infrastructure
{
    public class AuthDelegatingHandler : DelegatingHandler
    {
        private readonly IAuthRefreshClient _authClient;
        /// <summary>
        /// If this header is present, the request counts as already resent after a refresh; its
        /// value is never checked.
        /// </summary>
        private const string RetriedHeader = "X-Zalrator-Retried";
        /// <summary>
        /// Static, so 401s from every handler instance run their refreshes one after another.
        /// </summary>
        private static readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);
        public AuthDelegatingHandler(IAuthRefreshClient authClient)
        {
            _authClient = authClient;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken ct)
        {
            //  Attach current AccessToken
            var currentToken = UserSession.Instance.AccessToken;

            // When the session has no token, any Authorization header already on the request is
            // left in place.
            if (!string.IsNullOrEmpty(currentToken))
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", currentToken);
            }

            // First try to send
            HttpResponseMessage response = await base.SendAsync(request, ct);


            // Every non-401 status, including other errors, is returned untouched.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;


            // Prevent infinite loop
            if (request.Headers.Contains(RetriedHeader))
                return response; // second time 401, give up

            await _refreshLock.WaitAsync(ct);
            try
            {
                // Read only after the lock is taken, so a request that waited uses the refresh
                // token saved by the refresh that finished before it.
                var refreshToken = UserSession.Instance.RefreshToken;

                if (string.IsNullOrEmpty(refreshToken))
                {
                    await RedirectToAuthAsync();
                    return response;
                }
                var refreshResult = await _authClient.RefreshAsync(refreshToken, ct);

                // Both Success and non-null Data are required; a success with no data goes on to
                // the redirect.
                if (refreshResult.Success
                    && refreshResult.Data != null)

                {
                    // The new pair is stored (UserSession and the saved tokens) before the resend
                    // reads the access token back; the old refresh token is spent.
                    await TokenStore.SaveAsync(refreshResult.Data, App._serviceProvider.GetRequiredService<IBaseApiClient>());
                    // Rebuild original request and attach new token (clone)
                    var newToken = UserSession.Instance.AccessToken;
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        // A copy is needed because an HttpRequestMessage cannot be sent twice; the
                        // body is buffered into bytes so it can be sent again.
                        var cloned = await CloneRequestAsync(request);
                        cloned.Headers.Authorization =
                            new AuthenticationHeaderValue("Bearer", newToken);
                        // A marked request that comes back through this handler with a 401 is
                        // returned without another refresh.
                        cloned.Headers.TryAddWithoutValidation(RetriedHeader, "1");

                        // The first 401 is disposed here because the caller receives only the
                        // response to the resend.
                        response.Dispose();

                        // Sent straight to the inner handler, so a 401 on the resend reaches the
                        // caller as it is.
                        return await base.SendAsync(cloned, ct);
                    }
                }

                // Refresh failed -> navigate to the auth page (UI thread)
                await RedirectToAuthAsync();
                // Reached when the refresh fails or leaves no access token; the caller still
                // receives the original 401.
                return response;
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        private static Task RedirectToAuthAsync()
        {
            // Shell navigation must run on the main thread, so both the route choice and the Shell
            // calls run there.
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                string route = "";
                // No user id and not a guest goes to login, a guest goes to registration, and a
                // user with an id who is not a guest goes to bootstrap.
                if (string.IsNullOrEmpty(UserSession.Instance.UserId)
                    && !UserSession.Instance.IsGuest)
                    route = "/LoginPage";
                else if (UserSession.Instance.IsGuest)
                    route = "/RegisterPage";
                else
                {
                    route = "/BootstrapPage";
                }
                // Every navigation exception is swallowed, so a failed redirect never replaces the
                // 401 result.
                try
                {
                    if (Shell.Current != null)
                        Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;

                    if (Shell.Current != null)
                        await Shell.Current.GoToAsync((ShellNavigationState)route);
                }
                catch { /* swallow */ }
                return;

            });
        }

        private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage request)
        {
            // Copies the method, URI, request headers and content headers, including the old
            // Authorization header, which the caller then overwrites.
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);
            //  headers copy
            foreach (var h in request.Headers)
                clone.Headers.TryAddWithoutValidation(h.Key, h.Value);


            if (request.Content != null)
            {
                var bytes = await request.Content.ReadAsByteArrayAsync();
                var content = new ByteArrayContent(bytes);
                foreach (var h in request.Content.Headers)
                    content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                clone.Content = content;
            }

            return clone;
        }

        private static async Task<HttpRequestMessage> CloneRequestAsyncXXX(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri);

            if (request.Content != null)
            {
                var ms = new MemoryStream();
                await request.Content.CopyToAsync(ms);
                ms.Position = 0;

                clone.Content = new StreamContent(ms);


                foreach (var h in request.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            // copy request headers
            foreach (var h in request.Headers)
                clone.Headers.TryAddWithoutValidation(h.Key, h.Value);

            return clone;
        }
    }

}
