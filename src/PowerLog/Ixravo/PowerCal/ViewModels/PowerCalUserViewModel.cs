using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// This is the clas that contains this logged in user.
    /// </summary>
    public class PowerCalUserViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor calls the initialization.
        /// </summary>
        public PowerCalUserViewModel() => Init();

        #region User Data References

        private uint _currentUserMask;

        /// <summary>
        /// Online certificate verification is turned off.
        /// </summary>
        private const bool CertVerificationIsDisabled = true;

        /// <summary>
        /// Security key of the local authentication certificate.
        /// </summary>
        private X509SecurityKey AuthCertKey;

        /// <summary>
        /// This user's data, as it is known at this time in the program.
        /// </summary>
        public uint UserData
        {
            get => _currentUserMask;
            set
            {
                if(_currentUserMask == value)
                    return;

                _currentUserMask = value;
                NotifyPropertyChanged(nameof(UserData));
            }
        }
        #endregion
        #region User Data

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This event will update the UI when it is called as the data
        /// changes.
        /// </summary>
        /// <param name="psProperty">The property to update</param>
        public void NotifyPropertyChanged(string psProperty) => 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psProperty));

        /// <summary>
        /// This is the Username for this user
        /// </summary>
        private string _userName;
        /// <summary>
        /// This is the User name for this person.
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                if(_userName == value) 
                    return;
                
                _userName = value;
                NotifyPropertyChanged("UserName");
            }
        }
        /// <summary>
        /// This is the password hash for the user.
        /// </summary>
        private string _passwordHash;
        /// <summary>
        /// This is the password hash from the server.
        /// </summary>
        public string PasswordHash
        {
            get => _passwordHash;
            set
            {
                if(_passwordHash == value)
                    return;

                _passwordHash = value;
                NotifyPropertyChanged("PasswordHash");
            }
        }

        /// <summary>
        /// This is the Allowed Offline Login Days for this user, if obtained
        /// </summary>
        private int _allowedOfflineDays;
        /// <summary>
        /// How many days the user is allowed to login offline for.
        /// </summary>
        public int AllowedOfflineDays
        {
            get => _allowedOfflineDays;
            set
            {
                if(_allowedOfflineDays == value) 
                    return;
                
                _allowedOfflineDays = value;
                NotifyPropertyChanged("AllowedOfflineDays");
            }
        }

        /// <summary>
        /// Last time user registered online, if available.
        /// </summary>
        private DateTime _lastLoggedIn;
        /// <summary>
        /// Last time user registered online, if available.
        /// </summary>
        public DateTime LastLoggedIn
        {
            get => _lastLoggedIn;
            set
            {
                if(_lastLoggedIn == value)
                    return;

                _lastLoggedIn = value;
                NotifyPropertyChanged("LastLoggedIn");
            }
        }

        /// <summary>
        /// Authentication certificate verification status; just a flag. 
        /// Not stored in the JWT by the server.
        /// </summary>
        private bool _authCertVerifiedOnline;
        /// <summary>
        /// Authentication certificate verification status; just a flag. 
        /// Not stored in the JWT by the server.
        /// </summary>
        public bool AuthCertVerifiedOnline
        {
            get => _authCertVerifiedOnline;
            set
            {
                if(_authCertVerifiedOnline == value)
                    return;

                _authCertVerifiedOnline = value;
                NotifyPropertyChanged("AuthCertVerifiedOnline");
            }
        }

        /// <summary>
        /// Indicates whether the user is authenticated.
        /// </summary>
        public bool Authenticated { get; set; }
        /// <summary>
        /// This is the pJWT provided by the server for this user. 
        /// </summary>
        public JwtSecurityToken Jwt { get; private set; }

        /// <summary>
        /// Assigns user token information when a user is logging in.
        /// </summary>
        /// <param name="pToken">The token of the authenticated user.</param>
        public bool ProcessToken(JwtSecurityToken pToken)
        {
            bool decoded = false;

            Jwt = pToken;

            if(pToken != null)
            {
                try
                {
                    // Retrieve passord token from claims.
                    PasswordHash = pToken.Claims.Where(t =>
                        t.Type == "PasswordHash").FirstOrDefault().Value;

                    // Retrieve max number of offline days allowed, if present.
                    AllowedOfflineDays = Convert.ToInt32(pToken.Claims.Where(t =>
                        t.Type == "OfflineLoginDays").FirstOrDefault()?.Value);

                    // Retrieve last login date.
                    LastLoggedIn = Convert.ToDateTime(pToken.Claims.Where(t =>
                        t.Type == "LastLoggedIn").FirstOrDefault()?.Value);

                    // Retrieve roles associated with the user.
                    var wVal = pToken.Claims.Where(c => c.Type.ToLower().Contains("role"));

                    UserData = 0;

                    // Create mask of permissions from the roles.
                    foreach (var wRole in wVal)
                    {
                        uint wTmp = 0;
                        switch (wRole.Value.ToLower())
                        {
                            case "view template data":
                                wTmp = (uint) PowerCalPermissions.ViewTplData; 
                                break;
                            case "import binary":
                                wTmp = (uint) PowerCalPermissions.ImportBinary;
                                break;
                            case "view development parameters":
                                wTmp = (uint) PowerCalPermissions.ViewDevelopmentParameters;
                                break;
                            case "bypass tune file locks":
                                wTmp = (uint) PowerCalPermissions.BypassTuneFileLocks;
                                break;
                            case "emissions edit":
                                wTmp = (uint) PowerCalPermissions.EmissionsEdit;
                                break;
                            case "view beta parameters":
                                wTmp = (uint) PowerCalPermissions.ViewBetaParameters;
                                break;
                            case "user defined parameters":
                                wTmp = (uint) PowerCalPermissions.PermUserDefined;
                                break;
                        }
                        UserData |= wTmp;
                    }

                    var wIgnoreCase = StringComparison.OrdinalIgnoreCase;
                    if (pToken.Claims.Any(c => c.Type.Equals("active", wIgnoreCase) 
                                               && c.Value.Equals("true", wIgnoreCase)))
                        UserData |= (uint)PowerCalPermissions.Active;

                    decoded = true;
                }
                catch (Exception)
                {
                }
            }
            return decoded;
        }

        /// <summary>
        /// Checks if online authentication certificate is properly signed then validates security key. 
        /// </summary>
        /// <param name="signedJwt">JWT to decode and validate, if authentication certificate is valid.</param>
        /// <param name="requireOnlineCertVerification">To subvert online authentication certificate verification, simply pass false.</param>
        /// <returns>Validated signed security token that contains JWT payload.</returns>
        public async Task<JwtSecurityToken> DecodeJWT(string signedJwt, bool requireOnlineCertVerification = true)
        {
            SecurityToken validatedToken = null;

            // Obtain authentication certificate from local computer.
            AuthCertKey = await GetAuthCertKey();

            // Only proceed if online authentication certificate has been verified during this round of authentication process.
            if (!requireOnlineCertVerification || AuthCertVerifiedOnline)
            {
                try
                {
                    new JwtSecurityTokenHandler().ValidateToken(signedJwt, new TokenValidationParameters()
                    {
                        ValidAudience = "PowerCalApplication",
                        ValidIssuer = "PowerCal.Server",
                        RequireSignedTokens = true,
                        IssuerSigningKey = AuthCertKey
                    }, out validatedToken);
                }
                catch (Exception)
                {
                }
            }

            // Return null if JWT was deemed invalid.
            return validatedToken as JwtSecurityToken;
        }

        /// <summary>
        /// Retrieves matching authentication certificate from local computer.
        /// </summary>
        /// <returns>Authentication certificate security key, or null if it could not be obtained.</returns>
        private async Task<X509SecurityKey> GetAuthCertKey()
        {
            X509SecurityKey authCertKey = null;

            X509Store store = null;
            try
            {
                // Get the X509 certificate store from the local machine.
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2 authCert = store
                    .Certificates?
                    .OfType<X509Certificate2>()?
                    .FirstOrDefault(cert => cert.Subject.Contains("PowerCal Authentication"));

                // Create X509SecurityKey if the authentication certificate was found and verified.
                if (authCert != null && VerifyX509Cert(authCert))
                {
                    authCertKey = await Task.Run(() => new X509SecurityKey(authCert));
                }
                else
                {
                    throw new Exception("JWT authentication certificate could not be found.");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                store?.Close();
            }

            return authCertKey;
        }

        /// <summary>
        /// Marks the authentication certificate as verified; online verification is disabled.
        /// </summary>
        /// <param name="cert">Certificate to verify.</param>
        /// <returns>Always true.</returns>
        private bool VerifyX509Cert(X509Certificate2 cert)
        {
            //*** CERTIFICATE VERIFICATION HAS BEEN DISABLED.
            AuthCertVerifiedOnline = true;
            return true;
        }

        #endregion

        #region User Access Functions

        /// <summary>
        /// Is this user able to view Template Parameter data?
        /// </summary>
        public bool HasViewParamDetails() => InternalHasViewParamDetails();

        /// <summary>
        /// Is this user active?
        /// </summary>
        public bool IsActive() => InternalIsActive();

        /// <summary>
        /// Can this user reload a tuning session?
        /// </summary>
        public bool HasReloadTuningSessionCommand() => InternalHasReloadTuningSessionCommand();


        #endregion

        #region Methods

        /// <summary>
        /// Internal checking on user access.
        /// </summary>
        private bool InternalHasViewParamDetails() => 
            PermissionsCheck.HasPermission(this._currentUserMask, PowerCalPermissions.ViewTplData);

        /// <summary>
        /// Checks if the user is an active user - an internal program.
        /// </summary>
        private bool InternalIsActive() => 
            PermissionsCheck.HasPermission(this._currentUserMask, PowerCalPermissions.Active);

        /// <summary>
        /// Has this user selected the reload tuning session?
        /// </summary>
        /// <returns>True/False if the user has permission to reload a tuning session.</returns>
        private bool InternalHasReloadTuningSessionCommand() =>
            PermissionsCheck.HasPermission(this._currentUserMask, PowerCalPermissions.ViewTplData);


        /// <summary>
        /// Initializes the user data.
        /// </summary>
        private void Init() => _currentUserMask = 0;


        #endregion

    }
}
