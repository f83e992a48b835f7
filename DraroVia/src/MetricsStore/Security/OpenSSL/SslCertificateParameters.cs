/*
 * Carries the subject fields, alternative names, CA settings and optional file paths for
 * OpenSslService. Any path left null makes the service use a file in its temp folder for that call
 * instead.
 */
#nullable disable

using System.Collections.Generic;

namespace MetricsStore.Security.OpenSSL;

public sealed class SslCertificateParameters
{
    public string CommonName { get; set; }

    public string OrganizationName { get; set; }

    public string OrganizationalUnitName { get; set; }

    public string EmailAddress { get; set; }

    public string LocalityOrCityName { get; set; }

    public string StateOrProvinceName { get; set; }

    public string CountryName { get; set; }

    public string CACommonName { get; set; }

    /// <summary>
    /// Used as the -days value for the root certificate and in the CA config's validity
    /// placeholder.
    /// </summary>
    public int CALifetimeInDays { get; set; }

    /// <summary>
    /// Each entry becomes an IP: alternative name, just as each DomainNames entry becomes a DNS:
    /// one.
    /// </summary>
    public List<string> IPAddresses { get; set; } = new();

    public List<string> DomainNames { get; set; } = new();

    public string HttpsCertificatePath { get; set; }

    public string HttpsPrivateKeyPath { get; set; }

    public string RootCACertificatePath { get; set; }

    public string RootCAPrivateKeyPath { get; set; }

    public string PfxCertPath { get; set; }

    public string SingleFilePemPath { get; set; }
}
