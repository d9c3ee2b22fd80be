/*
 * Accepts an X.509 certificate only when its subject has exactly four comma-separated parts that
 * match fixed CN, O, L and C values, and its thumbprint equals a fixed value.
 */
namespace Nordalix.AutoUpdate.Certificate
{
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    public static class LimeCertificate
    {
        private const string CommonName = "CN=Example Software Vendor Ltd";

        private const string Organization = "O=Example Software Vendor Ltd";

        private const string Location = "L=Exampleville";

        private const string Country = "C=SE";

        private const string ThumbPrint = "337615D88C5E68534A72D107216F4607219B9195";

        private const int CertificateSize = 4;

        /// <summary>
        /// A subject with an extra OU part has five parts and fails the count check; a subject
        /// value that contains a comma also splits into extra parts. Each part is matched
        /// ordinally, so case and inner spacing must match exactly. The thumbprint is compared,
        /// also ordinally, only after all four parts match.
        /// </summary>
        public static bool CertificateIsValid(X509Certificate2 cert)
        {
            var splittedCert = cert.Subject.Split(',').Select(p => p.Trim()).ToList();

            // Certificate needs to have a size of four (4).
            if (splittedCert.Count == CertificateSize)
            {
                if (splittedCert.Exists(p => p.Equals(CommonName, System.StringComparison.Ordinal)))
                {
                    if (splittedCert.Exists(p => p.Equals(Organization, System.StringComparison.Ordinal)))
                    {
                        if (splittedCert.Exists(p => p.Equals(Location, System.StringComparison.Ordinal)))
                        {
                            if (splittedCert.Exists(p => p.Equals(Country, System.StringComparison.Ordinal)))
                            {
                                return cert.Thumbprint.Equals(ThumbPrint, System.StringComparison.Ordinal);
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
