/*
 * Three views: login, password reset and sign-up.
 */
namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint
{
    public enum ViewType
    {
        LoginView,
        PasswordResetView,
        SignUpView
    }
}
