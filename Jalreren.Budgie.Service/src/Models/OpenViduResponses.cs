namespace Jalreren.Budgie.Service.Models
{
    /// <summary>
    /// The answer of the OpenVidu server to POST /api/sessions.
    /// </summary>
    public class OpenViduSessionResponse
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// The answer of the OpenVidu server to POST /api/tokens.
    /// </summary>
    public class OpenViduTokenResponse
    {
        public string Token { get; set; }
    }
}
