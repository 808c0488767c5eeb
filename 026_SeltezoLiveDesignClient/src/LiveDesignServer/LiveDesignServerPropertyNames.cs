/*
 * Names of server settings covering LiveDesign mode, authentication-service and SAML switches,
 * legacy user management, password autocomplete and password reset. They are static readonly
 * strings rather than constants, so they cannot be used as switch case labels or attribute
 * arguments.
 */
namespace Seltezo.LiveDesign.Client.LiveDesignServer;

public static class LiveDesignServerPropertyNames
{
  public static readonly string AuthnSamlEnabled = "AUTHN_SAML_ENABLED";
  public static readonly string LiveDesignMode = "LIVEDESIGN_MODE";
  public static readonly string UseAuthnService = "USE_AUTHN_SERVICE";
  public static readonly string UseAuthnServiceForUserLdLogin = "USE_AUTHN_SERVICE_FOR_USER_LD_LOGIN";
  public static readonly string EnableLegacyUserManagement = "ENABLE_LEGACY_USER_MANAGEMENT";
  public static readonly string DisablePasswordAutocomplete = "DISABLE_PASSWORD_AUTOCOMPLETE";
  public static readonly string EnableSaml = "ENABLE_SAML";
  public static readonly string EnablePasswordReset = "ENABLE_PASSWORD_RESET";
  public static readonly string ResetPasswordLink = "RESET_PASSWORD_LINK";
}
