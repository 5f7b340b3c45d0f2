/*
 * Three login modes: normal, password reset and sign-up.
 */
namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint
{
    public enum LoginType
    {
        Normal,
        PasswordReset,
        SignUp
    }
}
