using Ixravo.PowerCal.ViewModels;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Xunit;

namespace PowerLog.Tests
{
    public class PowerCalUserTests
    {
        private static JwtSecurityToken Token(params Claim[] claims) =>
            new JwtSecurityToken("PowerCal.Server", "PowerCalApplication", claims);

        [Fact]
        public void RoleClaimsBecomeAPermissionMaskEvenWithoutTheOptionalClaims()
        {
            var user = new PowerCalUserViewModel();
            Assert.True(user.ProcessToken(Token(
                new Claim("PasswordHash", "hash"),
                new Claim(ClaimTypes.Role, "View Template Data"),
                new Claim("role", "import binary"),
                new Claim("active", "True"))));

            Assert.Equal((uint)(PowerCalPermissions.ViewTplData | PowerCalPermissions.ImportBinary | PowerCalPermissions.Active), user.UserData);
            Assert.True(user.HasViewParamDetails());
            Assert.True(user.HasReloadTuningSessionCommand());
            Assert.True(user.IsActive());
            Assert.Equal(0, user.AllowedOfflineDays);

            Assert.True(user.ProcessToken(Token(new Claim("PasswordHash", "hash"), new Claim("OfflineLoginDays", "7"), new Claim("role", "emissions edit"))));
            Assert.Equal(7, user.AllowedOfflineDays);
            Assert.False(user.IsActive());
            Assert.False(user.HasViewParamDetails());
            Assert.False(user.ProcessToken(Token(new Claim("role", "emissions edit"))));
        }

        [Fact]
        public async System.Threading.Tasks.Task ATokenThatCannotBeVerifiedIsRefused()
        {
            var unsigned = new JwtSecurityTokenHandler().WriteToken(Token(new Claim("PasswordHash", "hash"), new Claim("active", "true")));
            var user = new PowerCalUserViewModel();
            Assert.Null(await user.DecodeJWT(unsigned));
            Assert.Null(await user.DecodeJWT(unsigned, requireOnlineCertVerification: false));
        }
    }
}
