using System.Drawing;
using System.Globalization;
using System.Resources;

namespace UiSmartphone.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources() { }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("UiSmartphone.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Str(string key)
        {
            return ResourceManager.GetString(key, resourceCulture);
        }

        private static object Obj(string key)
        {
            return ResourceManager.GetObject(key, resourceCulture);
        }

        internal static Icon _16rsa { get { return (Icon)Obj("_16rsa"); } }
        internal static string ABOUT_about { get { return Str("ABOUT_about"); } }
        internal static string ABOUT_build { get { return Str("ABOUT_build"); } }
        internal static string ABOUT_copright { get { return Str("ABOUT_copright"); } }
        internal static string ABOUT_platform { get { return Str("ABOUT_platform"); } }
        internal static string ABOUT_rights { get { return Str("ABOUT_rights"); } }
        internal static string blank { get { return Str("blank"); } }
        internal static string CP_confirmPass { get { return Str("CP_confirmPass"); } }
        internal static string CP_newPass { get { return Str("CP_newPass"); } }
        internal static string CP_prompt { get { return Str("CP_prompt"); } }
        internal static string CPin_error { get { return Str("CPin_error"); } }
        internal static string DL_activation { get { return Str("DL_activation"); } }
        internal static string DL_change { get { return Str("DL_change"); } }
        internal static string DL_enterurl { get { return Str("DL_enterurl"); } }
        internal static string DL_http { get { return Str("DL_http"); } }
        internal static string DL_title { get { return Str("DL_title"); } }
        internal static string DLIP_status { get { return Str("DLIP_status"); } }
        internal static Icon Folder_16 { get { return (Icon)Obj("Folder_16"); } }
        internal static string G_about { get { return Str("G_about"); } }
        internal static string G_cancel { get { return Str("G_cancel"); } }
        internal static string G_clear { get { return Str("G_clear"); } }
        internal static string G_codebox { get { return Str("G_codebox"); } }
        internal static string G_error { get { return Str("G_error"); } }
        internal static string G_errorEntry { get { return Str("G_errorEntry"); } }
        internal static string G_exit { get { return Str("G_exit"); } }
        internal static string G_file_end { get { return Str("G_file_end"); } }
        internal static string G_help { get { return Str("G_help"); } }
        internal static string G_helpContents { get { return Str("G_helpContents"); } }
        internal static string G_install { get { return Str("G_install"); } }
        internal static string G_manage { get { return Str("G_manage"); } }
        internal static string G_menu { get { return Str("G_menu"); } }
        internal static string G_newName { get { return Str("G_newName"); } }
        internal static string G_numeric { get { return Str("G_numeric"); } }
        internal static string G_ok { get { return Str("G_ok"); } }
        internal static string G_password { get { return Str("G_password"); } }
        internal static string G_paste { get { return Str("G_paste"); } }
        internal static string G_sdtid_passwd { get { return Str("G_sdtid_passwd"); } }
        internal static string G_success { get { return Str("G_success"); } }
        internal static string GP_hide { get { return Str("GP_hide"); } }
        internal static string GP_Show { get { return Str("GP_Show"); } }
        internal static string GPin_0000 { get { return Str("GPin_0000"); } }
        internal static string GPin_enter { get { return Str("GPin_enter"); } }
        internal static string GPin_error { get { return Str("GPin_error"); } }
        internal static string Gpin_Message { get { return Str("Gpin_Message"); } }
        internal static string INSTALL_errorCertAuth { get { return Str("INSTALL_errorCertAuth"); } }
        internal static string INSTALL_errorDownload { get { return Str("INSTALL_errorDownload"); } }
        internal static string INSTALL_errorInstall { get { return Str("INSTALL_errorInstall"); } }
        internal static string INSTALL_file { get { return Str("INSTALL_file"); } }
        internal static string INSTALL_foundFile { get { return Str("INSTALL_foundFile"); } }
        internal static string INSTALL_manual { get { return Str("INSTALL_manual"); } }
        internal static string INSTALL_new { get { return Str("INSTALL_new"); } }
        internal static string INSTALL_numeric { get { return Str("INSTALL_numeric"); } }
        internal static string INSTALL_paste { get { return Str("INSTALL_paste"); } }
        internal static string INSTALL_select { get { return Str("INSTALL_select"); } }
        internal static string INSTALL_tokenInstall { get { return Str("INSTALL_tokenInstall"); } }
        internal static string INSTALL_tsf { get { return Str("INSTALL_tsf"); } }
        internal static string INSTALL_web { get { return Str("INSTALL_web"); } }
        internal static string LIC_accept { get { return Str("LIC_accept"); } }
        internal static string LIC_read { get { return Str("LIC_read"); } }
        internal static string LIC_reject { get { return Str("LIC_reject"); } }
        internal static string License { get { return Str("License"); } }
        internal static Bitmap logo { get { return (Bitmap)Obj("logo"); } }
        internal static string MANAGE_changeName { get { return Str("MANAGE_changeName"); } }
        internal static string MANAGE_delete { get { return Str("MANAGE_delete"); } }
        internal static string MANAGE_errorChangingName { get { return Str("MANAGE_errorChangingName"); } }
        internal static string MANAGE_manage { get { return Str("MANAGE_manage"); } }
        internal static string MANAGE_matchError { get { return Str("MANAGE_matchError"); } }
        internal static string MANAGE_passcode { get { return Str("MANAGE_passcode"); } }
        internal static string MANAGE_pwdEnabled { get { return Str("MANAGE_pwdEnabled"); } }
        internal static string MANAGE_pwdError { get { return Str("MANAGE_pwdError"); } }
        internal static string MANAGE_pwdSuccess { get { return Str("MANAGE_pwdSuccess"); } }
        internal static string MANAGE_securityWarning { get { return Str("MANAGE_securityWarning"); } }
        internal static string MANAGE_show { get { return Str("MANAGE_show"); } }
        internal static string MANAGE_sureDisable { get { return Str("MANAGE_sureDisable"); } }
        internal static string MANAGE_token_pwd { get { return Str("MANAGE_token_pwd"); } }
        internal static string MANAGE_tokencode { get { return Str("MANAGE_tokencode"); } }
        internal static string MANAGE_tokenNameChange { get { return Str("MANAGE_tokenNameChange"); } }
        internal static Icon OpenFolder_16 { get { return (Icon)Obj("OpenFolder_16"); } }
        internal static string PASSWORD_requirement { get { return Str("PASSWORD_requirement"); } }
        internal static Icon LanveNex { get { return (Icon)Obj("LanveNex"); } }
        internal static string SHOW_copyPasscode { get { return Str("SHOW_copyPasscode"); } }
        internal static string SHOW_copyTokencode { get { return Str("SHOW_copyTokencode"); } }
        internal static string SHOW_passcode { get { return Str("SHOW_passcode"); } }
        internal static string SHOW_pinInstructions { get { return Str("SHOW_pinInstructions"); } }
        internal static string SHOW_reenter { get { return Str("SHOW_reenter"); } }
        internal static string SHOW_tokencode { get { return Str("SHOW_tokencode"); } }
        internal static string test { get { return Str("test"); } }
        internal static string TI_serial { get { return Str("TI_serial"); } }
        internal static Icon TreeView { get { return (Icon)Obj("TreeView"); } }
        internal static string TSF_code { get { return Str("TSF_code"); } }
        internal static string TSF_enter { get { return Str("TSF_enter"); } }
        internal static string TSF_errorInvalid { get { return Str("TSF_errorInvalid"); } }
    }
}
