namespace GarmeVan.WebView
{
    /// <summary>
    /// Certificate error kinds as the Chromium process sends them in certificateError (its net error codes).
    /// </summary>
    public enum CertificateErrorType
    {
        CommonNameInvalid = -200,
        DateInvalid = -201,
        AuthorityInvalid = -202,
        ContainsErrors = -203,
        NoRevocationMechanism = -204,
        UnableToCheckRevocation = -205,
        Revoked = -206,
        Invalid = -207,
        WeakSignatureAlgorithm = -208,
        NonUniqueName = -210,
        WeakKey = -211,
        NameConstraintViolation = -212,
        ValidityTooLong = -213
    }
}
