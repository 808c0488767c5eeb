using System.Windows.Forms;
using Seltezo.DataFunctionCore;

namespace Seltezo.DataFunctionForms;

/// <summary>
/// Signs the Pipeline Pilot client in with what the user enters in the login view.
/// </summary>
public static class LoginDialog
{
    /// <summary>
    /// False when the user cancels or the server refuses the login (the refusal is shown).
    /// </summary>
    public static bool ShowLoginDialog(ModelContext p_context, IWin32Window p_owner)
    {
        var l_login = new LoginModel(p_context.PreferenceData);
        using (var l_view = new LoginView(l_login))
        {
            if (l_view.ShowDialog(p_owner) != DialogResult.OK)
            {
                return false;
            }
        }
        try
        {
            l_login.Process(p_context, false);
            return true;
        }
        catch (LoginInvalidException ex)
        {
            MessageBox.Show(p_owner, ex.Message);
            return false;
        }
    }
}
