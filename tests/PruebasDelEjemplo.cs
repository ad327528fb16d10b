/*
 * Integration tests that run the example Program in memory through WebApplicationFactory. The
 * class fixture shares one factory and client across the tests. Tests that need a fresh start or a
 * real Kestrel server build their own factory. Token signs a JWT with the Jwt section of the app's
 * own configuration, and Protegido sends it as a bearer token to the protected route, returning
 * only the status. Ensamblado emits small in-memory assemblies, which are used to check that
 * startup survives a type whose base can't be resolved.
 */
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;

using Dalrazo.Autenticacion.Configuraciones;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Dalrazo.Pruebas;

/// <summary>
/// One test a job, through the example app as its Program joins the library.
/// </summary>
public class PruebasDelEjemplo: IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> fabrica;
    private readonly HttpClient cliente;

    public PruebasDelEjemplo(WebApplicationFactory<Program> p_fabrica)
    {
        fabrica= p_fabrica;
        cliente= p_fabrica.CreateClient();
    }

    [Fact]
    public async Task SirveElArchivoIncrustado()
    {
        // Both files come from the embedded wwwroot, including one under a nested area path.
        Assert.Equal("Hola desde un archivo incrustado.\n", await cliente.GetStringAsync("/hola.txt"));
        Assert.Equal("Precios del area de ventas.\n", await cliente.GetStringAsync("/Areas/Ventas/precios.txt"));

        // A loaded assembly with a type whose dependency can't be loaded doesn't stop the start.
        Assembly.Load(Ensamblado("Dependiente", new AssemblyLoadContext(null).LoadFromStream(new MemoryStream(Ensamblado("Dependencia", null))).GetType("Tipo")));
        // A new factory runs startup again after the extra assembly is loaded; the shared client's
        // app had already started before it.
        using var v_fabrica= new WebApplicationFactory<Program>();
        Assert.Equal("Hola desde un archivo incrustado.\n", await v_fabrica.CreateClient().GetStringAsync("/hola.txt"));
    }

    [Fact]
    public async Task JwtAceptaLaClaveDeLosAjustesYRechazaOtra()
    {
        // A null key means the configured key, so this token validates and the user holds both
        // requirements.
        Assert.Equal(HttpStatusCode.OK, await Protegido(Token(null, "leer", "escribir")));
        // HmacSha256 signing needs a key of at least 256 bits, hence a different key at least 32
        // bytes long; a wrong signature gives 401.
        Assert.Equal(HttpStatusCode.Unauthorized, await Protegido(Token("otra-clave-de-al-menos-treinta-y-dos-bytes", "leer", "escribir")));
    }

    [Fact]
    public async Task RequisitosExigenTodos()
    {
        // Holding only one of the two requirements gives 403, not 401, since the token itself is
        // valid.
        Assert.Equal(HttpStatusCode.Forbidden, await Protegido(Token(null, "leer")));

        // Concurrent requests that need policies not yet registered.
        var v_nombres= Enumerable.Range(0, 20000).Select(i => $"requisito{i}").ToArray();
        // The provider creates a policy on first request for an unknown name. After 20000
        // concurrent requests, the test expects every name to be found in AuthorizationOptions, so
        // no registration may be lost to the concurrency.
        var v_proveedor= fabrica.Services.GetRequiredService<IAuthorizationPolicyProvider>();
        await Parallel.ForEachAsync(v_nombres, async (p_nombre, _) => await v_proveedor.GetPolicyAsync(p_nombre));
        var v_opciones= fabrica.Services.GetRequiredService<IOptions<AuthorizationOptions>>().Value;
        Assert.All(v_nombres, p_nombre => Assert.NotNull(v_opciones.GetPolicy(p_nombre)));
    }

    [Fact]
    public async Task EnumSeEnlazaYSeEscribePorNombre()
    {
        // The JSON body is the quoted name, not the number 2.
        Assert.Equal("\"Azul\"", await cliente.GetStringAsync("/api/colores/Azul"));
    }

    [Fact]
    public async Task ElementosLimitadosAlMaximo()
    {
        // 500 is lowered to the configured maximum of 50, and a missing value is also set to 50
        // rather than left at 0.
        Assert.Equal("50", await cliente.GetStringAsync("/api/elementos?cantidad=500"));
        Assert.Equal("50", await cliente.GetStringAsync("/api/elementos"));
    }

    [Fact]
    public async Task ValidacionDeModeloRechazaElParametro()
    {
        // 30 is outside Range(1, 10), so the answer is 400 and the error names the parameter.
        var v_respuesta= await cliente.GetAsync("/api/validacion?numero=30");

        Assert.Equal(HttpStatusCode.BadRequest, v_respuesta.StatusCode);
        Assert.Contains("numero", await v_respuesta.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ExcepcionSeRespondeEnJson()
    {
        var v_respuesta= await cliente.GetAsync("/api/excepciones/no-existe");
        var v_cuerpo= JsonDocument.Parse(await v_respuesta.Content.ReadAsStringAsync()).RootElement;

        // NoExisteException maps to 404, and the exception's message is returned in
        // mensajeDeError.
        Assert.Equal(HttpStatusCode.NotFound, v_respuesta.StatusCode);
        Assert.Equal("No encontrado", v_cuerpo.GetProperty("descripcionDeError").GetString());
        Assert.Equal("No hay tal elemento", v_cuerpo.GetProperty("mensajeDeError").GetString());
    }

    [Fact]
    public async Task RutaEstandarOAMedida()
    {
        // An unprefixed route reaches the custom action; STD selects the standard one.
        Assert.Equal("a medida", await cliente.GetStringAsync("/api/ruta"));
        Assert.Equal("estandar", await cliente.GetStringAsync("/STD/api/ruta"));
        Assert.Equal("a medida", await cliente.GetStringAsync("/CUS/api/ruta"));
    }

    [Fact]
    public async Task DecodingCompletoEnKestrel()
    {
        // The test server leaves RawTarget unset; Kestrel sets it.
        using var v_fabrica= new WebApplicationFactory<Program>();
        // Port 0 lets the system choose a free port.
        v_fabrica.UseKestrel(p_kestrel => p_kestrel.Listen(IPAddress.Loopback, 0));
        v_fabrica.StartServer();

        // %2F becomes "/" in the route value, which needs the raw target that only Kestrel
        // supplies.
        Assert.Equal("a/b", await v_fabrica.CreateClient().GetStringAsync("/api/eco/a%2Fb"));
    }

    /// <summary>
    /// Emits an assembly named p_nombre with one public type "Tipo" deriving from p_base, or from
    /// object when it is null, and returns it as bytes.
    /// </summary>
    private static byte[] Ensamblado(string p_nombre, Type? p_base)
    {
        var v_ensamblado= new PersistedAssemblyBuilder(new AssemblyName(p_nombre), typeof(object).Assembly);
        v_ensamblado.DefineDynamicModule(p_nombre).DefineType("Tipo", TypeAttributes.Public, p_base).CreateType();
        using var v_flujo= new MemoryStream();
        v_ensamblado.Save(v_flujo);
        return v_flujo.ToArray();
    }

    private async Task<HttpStatusCode> Protegido(string p_token)
    {
        using var v_peticion= new HttpRequestMessage(HttpMethod.Get, "/api/protegido");
        // The token goes in the Authorization header with the Bearer scheme, as the JWT bearer
        // setup expects.
        v_peticion.Headers.Authorization= new("Bearer", p_token);
        return (await cliente.SendAsync(v_peticion)).StatusCode;
    }

    /// <summary>
    /// Reads the same Jwt settings the app binds, so issuer and audience always match and only the
    /// key can differ. The token expires in an hour and carries p_requisitos as an array under the
    /// "requisite" claim.
    /// </summary>
    private string Token(string? p_clave, params string[] p_requisitos)
    {
        var v_jwt= fabrica.Services.GetRequiredService<IConfiguration>().GetSection("Jwt").Get<OpcionesDeJwt>()!;
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer= v_jwt.Emisor,
            Audience= v_jwt.Audiencia,
            Expires= DateTime.UtcNow.AddHours(1),
            Claims= new Dictionary<string, object> { ["requisite"]= p_requisitos },
            SigningCredentials= new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(p_clave ?? v_jwt.Clave)), SecurityAlgorithms.HmacSha256)
        });
    }
}
