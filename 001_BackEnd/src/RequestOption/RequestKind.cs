namespace RequestOption
{
    /// <summary>
    /// How a SignedRequest is signed. The request builders name the kinds by the request they
    /// build; those names stand for the signing kinds that SignedRequest.ApplySignature handles.
    /// </summary>
    internal enum RequestKind
    {
        None,
        Basic,
        Simple,
        WithDateSaltToken,
        WithHashData,
        WithHashDataWithCustomHashKey,
        WithHashDataWithGPGS_EMail,
        WithHashDataWithGuest,

        /// <summary>The initialize request: signature key, no date.</summary>
        SignatureKey = Simple,
        /// <summary>Requests before login: signature key and client date.</summary>
        Public = Basic,
        ServerStatus = Basic,
        ServerStatusBody = Basic,
        /// <summary>Requests with the stored access token: session key.</summary>
        Authorized = WithHashData,
        /// <summary>Requests whose token AttachAccessToken picks: secret or session key.</summary>
        AttachedToken = WithHashDataWithCustomHashKey,
        Default = WithHashData,
    }
}
