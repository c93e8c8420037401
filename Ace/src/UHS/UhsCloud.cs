namespace Ace.UHS
{
    using System;
    using System.Net.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Collections.Specialized;

    /// <summary>
    ///   Represents the UHS cloud.
    /// </summary>
    public class UhsCloud
    {
        private readonly Uri _authServer;
        private readonly int _relayPort;
        private readonly string _appType;
        private readonly string _appVersion;
        private readonly X509Certificate _certificate;

        /// <summary>
        ///   Initializes a new instance of the <see cref = "UhsCloud" /> class.
        /// </summary>
        /// <param name = "authServer">Authentication server.</param>
        /// <param name="relayPort">Default TCP port of the relay server.</param>
        /// <param name = "appType">Application type.</param>
        /// <param name = "appVersion">Application version.</param>
        public UhsCloud(string authServer, int relayPort, string appType, string appVersion)
            : this(authServer, relayPort, appType, appVersion, null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "UhsCloud" /> class.
        /// </summary>
        /// <param name = "authServer">Authentication server.</param>
        /// <param name="relayPort">Default TCP port of the relay server.</param>
        /// <param name = "appType">Application type.</param>
        /// <param name = "appVersion">Application version.</param>
        /// <param name="certificate">Certificate that holds the authentication server public key.</param>
        public UhsCloud(string authServer, int relayPort, string appType, string appVersion, X509Certificate certificate)
        {
            _authServer = new Uri(authServer, UriKind.Absolute);
            _relayPort = relayPort;
            _appType = appType;
            _appVersion = appVersion;
            _certificate = certificate;
        }

        /// <summary>
        ///   Gets the authentication server.
        /// </summary>
        /// <value>The authentication server.</value>
        public string AuthServer
        {
            get { return _authServer.OriginalString; }
        }

        /// <summary>
        ///   Gets default TCP port of the relay server.
        /// </summary>
        /// <value>The TCP port of the relay server.</value>
        public int RelayPort
        {
            get { return _relayPort; }
        }

        /// <summary>
        ///   Gets the application type.
        /// </summary>
        /// <value>The application type.</value>
        public string AppType
        {
            get { return _appType; }
        }

        /// <summary>
        ///   Gets the application version.
        /// </summary>
        /// <value>The application version.</value>
        public string AppVersion
        {
            get { return _appVersion; }
        }

        /// <summary>
        ///   Gets the certificate.
        /// </summary>
        /// <value>The certificate.</value>
        public X509Certificate Certificate
        {
            get { return _certificate; }
        }

        /// <summary>
        ///   Validates the UHS server certificate.
        /// </summary>
        /// <param name = "sender">An object that contains state information for this validation.</param>
        /// <param name = "certificate">The certificate used to authenticate the remote party.</param>
        /// <param name = "chain">The chain of certificate authorities associated with the remote certificate.</param>
        /// <param name = "sslPolicyErrors">One or more errors associated with the remote certificate.</param>
        /// <returns><see langword = "true" /> if connection should proceed regardless of certificate validation results; <see langword = "false" /> otherwise.</returns>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            switch(sslPolicyErrors)
            {
                case SslPolicyErrors.None:
                    return true;
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    if(_certificate != null)
                    {
                        var trustedThumbprint = _certificate.GetCertHashString();
                        var chainElements = chain.ChainElements.GetEnumerator();
                        while(chainElements.MoveNext())
                        {
                            foreach(var status in chainElements.Current.ChainElementStatus)
                            {
                                if(status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
                                {
                                    return false;
                                }
                            }
                            if(chainElements.Current.Certificate.Thumbprint == trustedThumbprint)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        ///   Returns parameters to be used during UHS authentication.
        /// </summary>
        /// <param name="id">Product serial number.</param>
        /// <param name="passcode">One time passcode provided by the device today.</param>
        /// <returns>UHS authentication parameters.</returns>
        public NameValueCollection PrepareAuthenticationParams(string id, string passcode)
        {
            var date = DateTime.UtcNow.ToString(@"yyyy-MM-dd HH:mm:ss");
            return new NameValueCollection
                   {
                       {@"id", id},
                       {@"passcode", passcode},
                       {@"appType", AppType},
                       {@"appVer", AppVersion},
                       {@"date", date},
                       {@"signature", ComputeSignature(date, _authServer.PathAndQuery, id)}
                   };
        }

        private static string ComputeSignature(string date, string path, string id)
        {
            return (string)typeof(JenkinsHash32).InvokeMember(@"GetString", System.Reflection.BindingFlags.InvokeMethod, null, null, new object[] { date, path, id });
        }
    }
}
