namespace BackEnd.Functions
{
    /// <summary>Which login request PlayerFunctions builds: a token sign-in or a re-sign-in.</summary>
    internal enum LoginApiType
    {
        SignIn,
        ReSignIn,
    }
}
