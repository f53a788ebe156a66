namespace GarmeVan.WebView.Contracts.Cache
{
    public interface IAuthenticationManager
    {
        /// <summary>
        /// Deletes all stored authentication data.
        /// </summary>
        void DeleteAllEntries();

        /// <summary>
        /// Get authentication data for a certain domain, which contain username and password.
        /// </summary>
        /// <param name="origin">Domain name of the authentication entry.</param>
        /// <returns>Authentication data of the domain.</returns>
        IAuthenticationData GetAuthData(string origin);
    }

    public interface IAuthenticationData
    {
        void SetCredentials(string username, string password);

        void DeleteCredentials();

        string Password { get; }

        string Username { get; }

        bool HasCredentials { get; }
    }
}
