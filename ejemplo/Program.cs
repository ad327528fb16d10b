using System.Text.Json.Serialization;

using Dalrazo.Autenticacion.Configuraciones;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Mvc.Configuraciones;
using Dalrazo.Mvc.Filtros;

using static Dalrazo.Mvc.Configuraciones.OpcionesDeInyeccionDeAutorizacion;

// No file is on disk under this web root: wwwroot is embedded in the assembly and served by the library.
var v_constructor= WebApplication.CreateBuilder(new WebApplicationOptions { Args= args, WebRootPath= "publico" });

var v_inyeccion= new ProveedorDeOpcionesDeInyeccion();
var v_configuracion= new ProveedorDeOpcionesDeConfiguracion();

// Tokens come from an identity service outside this app; they are checked with these settings.
OpcionesDeJwt v_opcionesDeJwt= v_constructor.Configuration.GetSection("Jwt").Get<OpcionesDeJwt>()!;
v_inyeccion.Autenticacion().UsaJwtBearer(ref v_opcionesDeJwt);
v_inyeccion.Autorizacion().Usa(AutorizacionEstandar.Roles);
v_inyeccion.Autorizacion().Usa(AutorizacionEstandar.Requisitos);
v_inyeccion.Filtros().Incluye<FiltroMaximoElementos>();
v_inyeccion.ConversoresJson().Incluye(new JsonStringEnumConverter());
v_inyeccion.Mvc().Incluye(p_mvc => p_mvc.AddJsonOptions(p_json => p_json.ConfiguraConversoresJson(v_inyeccion)));

// Global filters are created through dependency injection.
v_constructor.Services.AddSingleton<FiltroMaximoElementos>();
v_constructor.Services.Configure<OpcionesFiltroMaximoElementos>(v_constructor.Configuration.GetSection("FiltroMaximoElementos"));
v_constructor.Services.ConfiguraAutenticacion(v_inyeccion);
v_constructor.Services.ConfiguraAutorizacion(v_inyeccion);
v_constructor.Services.AddControllers(p_mvc => p_mvc.ConfiguraFiltros(v_inyeccion)).ConfiguraMvc(v_inyeccion);

v_configuracion.ArchivosEstaticos().Usa();
var v_middlewares= v_configuracion.Middlewares();
v_middlewares.IncluyeExcepciones(0);
v_middlewares.IncluyeRouting(1);
v_middlewares.IncluyeEstandarOAMedida(2);
v_middlewares.IncluyeDecodingCompleto(3);
v_middlewares.IncluyeAutenticacion(4);
v_middlewares.IncluyeAutorizacion(5);
v_middlewares.IncluyeEndpoints(6);

var v_aplicacion= v_constructor.Build();
v_aplicacion.ConfiguraArchivosEstaticos(v_configuracion);
v_aplicacion.ConfiguraMiddlewares(v_configuracion);
v_aplicacion.Run();
