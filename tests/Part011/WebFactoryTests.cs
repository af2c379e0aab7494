/*
 * Tests WebFactory's rep sign-in and client password reset against a local API, held in env.Api,
 * that records every request. SignIn turns the callback-based LoginRep into a blocking call. A
 * successful sign-in keeps the response's TGID header as WebFactory.TGID, and ReturnWebClient
 * sends it on later requests. A refused login leaves the old token in place, while an accepted
 * answer without a token clears it, and neither sets Rep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalbeNia.Web.Models;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Enterprise.Tests.Part011
{
    /// <summary>
    /// This shares a collection with the validation tests, so the static WebFactory state is never
    /// used by two tests at once.
    /// </summary>
    [Collection("Part011")]
    public class WebFactoryTests
    {
        /// <summary>
        /// The tuple holds ok, passwordOk and error as Item1 to Item3, in the order LoginRep passes
        /// them to its callback.
        /// </summary>
        private static Tuple<bool, bool, Exception> SignIn(string user, string password)
        {
            Tuple<bool, bool, Exception> result = null;
            using (var done = new ManualResetEventSlim())
            {
                WebFactory.LoginRep(user, password, (ok, passwordOk, error) => { result = Tuple.Create(ok, passwordOk, error); done.Set(); });
                // Asserting on the wait makes a callback that never fires fail the test within 30
                // seconds rather than hang it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return result;
        }

        [Fact]
        public void SignIn_StoresTheSessionTokenAndSendsItAsTgidHeader()
        {
            using (var env = new Part011Env())
            {
                env.Api.On("POST /api/accountapi/loginrep", r => new LabApiStandIn.Answer
                {
                    Body = "{\"MustChangePassword\":false}",
                    Headers = new Dictionary<string, string> { { "TGID", "R-token-1" } },
                });
                // The route answers with an empty array, so the authenticated download below
                // succeeds.
                env.Api.On("GET /api/ClientDataSync/Drench", "[]");

                var result = SignIn("rep1", "pw1");

                Assert.True(result.Item1);
                Assert.Null(result.Item3);
                Assert.Equal("R-token-1", WebFactory.TGID);
                Assert.NotNull(WebFactory.Rep);
                // The body is read back as a LoginModel to confirm the credentials were posted as
                // JSON.
                var login = JsonConvert.DeserializeObject<LoginModel>(env.Api.RequestsTo("/api/accountapi/loginrep")[0].Body);
                Assert.Equal("rep1", login.UserName);
                Assert.Equal("pw1", login.Password);

                // Any client from ReturnWebClient carries the stored token, not only the one used
                // to sign in.
                WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("api/ClientDataSync/Drench"));
                Assert.Equal("R-token-1", env.Api.RequestsTo("/api/ClientDataSync/Drench")[0].Headers["TGID"]);
            }
        }

        [Fact]
        public void ForgotPassword_SendsTheEmailEscaped_SoAPlusSignIsNotReadAsASpace()
        {
            using (var env = new Part011Env())
            {
                env.Api.On("GET /api/accountapi/ForgotPasswordClient", "true");
                Tuple<bool, Exception> result = null;
                using (var done = new ManualResetEventSlim())
                {
                    WebFactory.ForgotPasswordClient("ann+lab@example.org", (sent, error) => { result = Tuple.Create(sent, error); done.Set(); });
                    Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                }

                Assert.True(result.Item1);
                var request = env.Api.RequestsTo("/api/accountapi/ForgotPasswordClient").Single();
                Assert.Equal("ann+lab@example.org", request.Query("clientemail"));
                // Query decodes back to the plus sign, but the raw path has none, so it was
                // percent-escaped. A bare '+' in a query string is read as a space.
                Assert.DoesNotContain("+", request.PathAndQuery);
            }
        }

        [Fact]
        public void FailedSignIn_ReportsFailure_WhetherRefusedOrAnsweredWithoutToken()
        {
            using (var env = new Part011Env())
            {
                // A 401 answer stands for a refused login.
                env.Api.On("POST /api/accountapi/loginrep", r => new LabApiStandIn.Answer { Status = 401, Body = "{}" });
                // This old token is set first to show that a refused login leaves it untouched.
                WebFactory.TGID = "old";

                var refused = SignIn("rep1", "bad");

                Assert.False(refused.Item1);
                Assert.NotNull(refused.Item3);
                Assert.Null(WebFactory.Rep);
                Assert.Equal("old", WebFactory.TGID);

                // The answer is a success with a body but no TGID header.
                env.Api.On("POST /api/accountapi/loginrep", "{\"MustChangePassword\":false}");

                var noToken = SignIn("rep1", "pw1");

                // An answer without a token is a failure that carries no exception, unlike the
                // refused case.
                Assert.False(noToken.Item1);
                Assert.Null(noToken.Item3);
                Assert.Null(WebFactory.Rep);
                Assert.True(string.IsNullOrEmpty(WebFactory.TGID));
                env.Api.On("GET /api/x", "1");
                WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("api/x"));
                // With the token cleared, no TGID header is sent at all.
                Assert.Null(env.Api.RequestsTo("/api/x")[0].Headers["TGID"]);
            }
        }
    }
}
