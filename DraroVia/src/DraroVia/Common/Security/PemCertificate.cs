namespace DraroVia.Common.Security
{
    /// <summary>
    /// A PEM encoded certificate together with its PEM encoded private key
    /// </summary>
    public class PemCertificate
    {
        private readonly byte[] _certificate;
        private readonly byte[] _privateKey;

        /// <summary>
        /// Holds the given arrays as they are, and the getters return the same arrays.
        /// </summary>
        public PemCertificate(byte[] certificate, byte[] privateKey)
        {
            _certificate = certificate;
            _privateKey = privateKey;
        }

        public byte[] GetCertificate() => _certificate;

        public byte[] GetPrivateKey() => _privateKey;
    }
}
