/*
 * Holds a product number, three nested settings objects, an environment name, and URLs and keys
 * per product line and service. The read-only URL_* members return other properties' values under
 * a second name, so assigning a Url* property also changes its alias. Most strings and the nested
 * objects use null!, which only silences nullable warnings: they remain null until assigned. A few
 * strings default to empty instead.
 */
namespace IXTEREN.ApiCommons.Models.Configuration;

public class BaseAppSettings : IAppSettings
{
	public int Produto { get; set; }

	/// <summary>
	/// These stay null until assigned, so reading a member through them first throws
	/// NullReferenceException.
	/// </summary>
	public BaseApiSettings ApiSettings { get; set; } = null!;
	public EsteiraSettings EsteiraSettings { get; set; } = null!;
	public UserSettings UserSettings { get; set; } = null!;

	/// <summary>
	/// Defaults to empty, unlike most of the strings below.
	/// </summary>
	public string Ambiente { get; set; } = string.Empty;
	public string UrlFrontConsig { get; set; } = null!;
	public string UrlFrontCartao { get; set; } = null!;
	public string UrlFrontFgts { get; set; } = null!;

	public string UrlBackConsig { get; set; } = null!;
	public string UrlBackCartao { get; set; } = null!;
	public string UrlBackFgts { get; set; } = null!;

	public string UrlAppComissoes { get; set; } = null!;
	public string UrlAppContabil { get; set; } = null!;

	public string UrlApiConsig { get; set; } = null!;
	public string UrlApiCartao { get; set; } = null!;
	public string UrlApiFgts { get; set; } = null!;
	public string UrlApiGed { get; set; } = null!;
	public string UrlApiRela { get; set; } = null!;
	public string UrlApiAcesso { get; set; } = null!;

	public string UrlWsConsig { get; set; } = null!;
	public string UrlWsCartao { get; set; } = null!;
	public string UrlWsFgts { get; set; } = null!;

	public string ApiKeyGed { get; set; } = null!;
	public string ApiKeyRela { get; set; } = null!;
	public string ApiKeyAcesso { get; set; } = null!;

	public string WebhookKeyFrontCartao { get; set; } = null!;
	public string WebhookKeyFrontConsig { get; set; } = null!;
	public string WebhookKeyFrontFGTS { get; set; } = null!;
	public string WebhookKeyBackCartao { get; set; } = null!;
	public string WebhookKeyBackConsig { get; set; } = null!;
	public string WebhookKeyBackFgts { get; set; } = null!;
	/// <summary>
	/// These two default to empty, while the other webhook keys start null.
	/// </summary>
	public string WebhookKeyFrontComissoes { get; set; } = string.Empty;
	public string WebhookKeyFrontContabil { get; set; } = string.Empty;

	public string UrlAcesso { get; set; } = null!;
	public string UrlAcessoConsig { get; set; } = null!;
	public string UrlAcessoFgts { get; set; } = null!;
	public string UrlAcessoCartao { get; set; } = null!;
	/// <summary>
	/// These aliases have no setter and always return the current value of the property they wrap,
	/// for example UrlAcessoCartao.
	/// </summary>
	public string URL_AcessoCartao => UrlAcessoCartao;
	public string URL_AcessoConsig => UrlAcessoConsig;
	public string URL_FrontConsig => UrlFrontConsig;
	public string URL_FrontFGTS => UrlFrontFgts;
	public string URL_BackOfficeConsig => UrlBackConsig;
	public string URL_BackOfficeFGTS => UrlBackFgts;
	public string URL_BackOfficeCartao => UrlBackCartao;
	public string URL_Contabil => UrlAppContabil;
	/// <summary>
	/// UrlMenu is its own stored value with no alias.
	/// </summary>
	public string UrlMenu { get; set; } = string.Empty;

	/// <summary>
	/// These stored properties are separate from UrlApiAcesso and ApiKeyAcesso, so each pair must
	/// be set on its own.
	/// </summary>
	public string URL_WebApiAcesso { get; set; } = null!;
	public string WebApiAcesso_Key { get; set; } = null!;

	/// <summary>
	/// These are likewise separate from UrlApiRela and ApiKeyRela.
	/// </summary>
	public string URL_WebApiRela { get; set; } = null!;
	public string KEY_WebApiRela { get; set; } = null!;

	/// <summary>
	/// An alias of UrlFrontCartao.
	/// </summary>
	public string URL_FrontCartao => UrlFrontCartao;

	/// <summary>
	/// Any use of this property raises a compiler warning. It is not linked to the per-product
	/// UrlComissoes* properties below.
	/// </summary>
	[Obsolete("Variável legado - pré centralização de variáveis")]
	public string URL_Comissoes { get; set; } = string.Empty;

	public string UrlComissoesConsig { get; set; } = string.Empty;
	public string UrlComissoesCartao { get; set; } = string.Empty;
	public string UrlComissoesFgts { get; set; } = string.Empty;
	public string DiretorioUdls { get; set; } = string.Empty;
	public string DiretorioGED { get; set; } = string.Empty;
	public string Licence { get; set; } = string.Empty;
}
