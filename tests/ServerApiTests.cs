/*
 * Checks the sign-in round trip with the server: a PIN request, phone verification, a geolocation
 * write and read, and refusal of an unknown token.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class ServerApiTests
    {
        [Fact]
        public void SignInGivesATokenTheServerAcceptsAndAnUnknownTokenIsRefused()
        {
            Restart();
            var mark = Mark;
            var kept = Authentication.InitPhoneAuth("03001110011").Result.Result;
            // The PIN appears only in output written after the mark, and verification takes it
            // joined with the value InitPhoneAuth returned.
            var pin = Regex.Match(Output(mark), @"03001110011: PIN (\d+)").Groups[1].Value;

            Assert.True(Authentication.VerifyPhone("03001110011", pin + kept).Result.Result);
            Assert.True(GeoLocationAPI.UpdateUserGeoLocation(11, "PP-140").Result.Result);
            Assert.Equal("PP-140", GeoLocationAPI.GetUserGeoLocation().Result.Result.Code);

            Settings.Token = Guid.NewGuid().ToString();
            Assert.Equal(ApiStatus.Unauthorized, GeoLocationAPI.GetUserGeoLocation().Result.Status);
        }
    }
}
