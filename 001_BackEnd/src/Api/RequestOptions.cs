namespace Api
{
    /// <summary>
    /// The backend service a request goes to; EndpointRegistry.GetServiceBaseUrl maps each to its
    /// base address.
    /// </summary>
    internal enum RequestOptions
    {
        None,
        Auth,
        Api,
        Gamer,
        GameInfo,
        Post,
        Social,
        Storage,
        WebCoupon,
    }
}
