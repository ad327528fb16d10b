/*
 * Decides between "/STD"-prefixed and "/CUS"-prefixed variants of an endpoint before the request
 * runs, then traces the path and the time the rest of the pipeline takes. It searches all route
 * endpoints for the request method using the undecoded path, without base, fragment or query. A
 * match replaces the endpoint, route values and Request.Path that routing chose. A prefixed
 * request drops its prefix and switches only to an endpoint with strictly fewer parameters. An
 * unprefixed request is retried with "/CUS" in front and switches when that endpoint has no more
 * parameters.
 */
namespace Dalrazo.Mvc.Middlewares;

public class MiddlewareEstandarOAMedida
{
    private readonly EndpointDataSource? _endpointDataSource;
    private readonly RequestDelegate _next;

    public MiddlewareEstandarOAMedida(Microsoft.AspNetCore.Http.RequestDelegate next, Microsoft.AspNetCore.Routing.EndpointDataSource endpointDataSource)
    {
        _endpointDataSource = endpointDataSource;
        _next = next;
    }

    public async Task InvokeAsync(HttpContext httpContext)
    {
        string metodo = httpContext.Request.Method;
        // RawTarget keeps escapes such as "%2F" that Request.Path has decoded. When RawTarget is
        // missing, the decoded Path is used instead.
        string? rutaCompleta = httpContext.Features.Get<IHttpRequestFeature>()?.RawTarget;
        PathString rutaCompletaSinQueryString;
        PathString rutaCompletaOriginal;
        Microsoft.AspNetCore.Http.Endpoint? endpointOriginal;

        if (!string.IsNullOrWhiteSpace(rutaCompleta))
        {
            string? rutaBase = httpContext.Features.Get<IHttpRequestFeature>()?.PathBase;
            // The base is removed only when the raw target starts with it, compared
            // case-insensitively.
            if (!string.IsNullOrWhiteSpace(rutaBase) && rutaCompleta.StartsWith(rutaBase, StringComparison.OrdinalIgnoreCase))
            {
                rutaCompleta = rutaCompleta[rutaBase.Length..];
            }
            rutaCompleta = rutaCompleta.Split("#")[0];
            rutaCompleta = rutaCompleta.Split("?")[0];
        }
        else
        {
            rutaCompleta = httpContext.Request.Path;
        }
        rutaCompletaSinQueryString = new PathString(rutaCompleta);
        // The decoded path and the endpoint routing picked are kept, to be rewritten and compared
        // with the search result below.
        rutaCompletaOriginal = httpContext.Request.Path;
        endpointOriginal = httpContext.GetEndpoint();

        if (PrimerTerminoDePathEs(rutaCompletaSinQueryString, "/STD"))
        {
            PathString rutaSinPrimerTermino = QuitarPrimerTermino(rutaCompletaSinQueryString);
            PathString rutaNormalizadaSinPrimerTermino = QuitarPrimerTermino(rutaCompletaOriginal);
            (RouteEndpoint routeEndpoint, RouteValueDictionary valorResultante)? endpointEncontrado = ObtenerEndpoint(rutaSinPrimerTermino, metodo);
            // Parameter count is the measure of specificity. For example, "/STD/api/x" routed to
            // "/STD/{*resto}" (1 parameter) switches to a literal "/api/x" template (0
            // parameters). A tie keeps routing's choice.
            if (endpointEncontrado?.routeEndpoint is not null &&
                (endpointOriginal is null || endpointEncontrado.Value.routeEndpoint.RoutePattern.Parameters.Count < (endpointOriginal as RouteEndpoint).RoutePattern.Parameters.Count))
            {
                httpContext.Request.Path = rutaNormalizadaSinPrimerTermino;
                httpContext.Request.RouteValues = endpointEncontrado?.valorResultante;
                httpContext.SetEndpoint(endpointEncontrado?.routeEndpoint);
            }
        }
        else if (PrimerTerminoDePathEs(rutaCompletaSinQueryString, "/CUS"))
        {
            PathString rutaSinPrimerTermino = QuitarPrimerTermino(rutaCompletaSinQueryString);
            PathString rutaNormalizadaSinPrimerTermino = QuitarPrimerTermino(rutaCompletaOriginal);
            (RouteEndpoint routeEndpoint, RouteValueDictionary valorResultante)? endpointEncontrado = ObtenerEndpoint(rutaSinPrimerTermino, metodo);
            if (endpointEncontrado?.routeEndpoint is not null &&
                (endpointOriginal is null || endpointEncontrado.Value.routeEndpoint.RoutePattern.Parameters.Count < (endpointOriginal as RouteEndpoint).RoutePattern.Parameters.Count))
            {
                httpContext.Request.Path = rutaNormalizadaSinPrimerTermino;
                httpContext.Request.RouteValues = endpointEncontrado?.valorResultante;
                httpContext.SetEndpoint(endpointEncontrado?.routeEndpoint);
            }
        }
        else
        {
            PathString rutaConPrimerTermino = AñadirPrimerTermino(rutaCompletaSinQueryString, "/CUS");
            PathString rutaNormalizadaConPrimerTermino = AñadirPrimerTermino(rutaCompletaOriginal, "/CUS");
            (RouteEndpoint routeEndpoint, RouteValueDictionary valorResultante)? endpointEncontrado = ObtenerEndpoint(rutaConPrimerTermino, metodo);
            if (endpointEncontrado?.routeEndpoint is not null)
            {
                // Unlike the prefixed branches, an equal count also switches, so with the same
                // number of parameters the "/CUS" endpoint wins.
                if (endpointOriginal is null || endpointEncontrado.Value.routeEndpoint.RoutePattern.Parameters.Count <= (endpointOriginal as RouteEndpoint).RoutePattern.Parameters.Count)
                {
                    httpContext.Request.Path = rutaNormalizadaConPrimerTermino;
                    httpContext.Request.RouteValues = endpointEncontrado?.valorResultante;
                    httpContext.SetEndpoint(endpointEncontrado?.routeEndpoint);
                }
            }
        }
        System.Diagnostics.Trace.WriteLine($">>> Inicio endpoint: {httpContext.Request.Path}");
        System.Diagnostics.Stopwatch v_crono = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            await _next(httpContext);
        }
        finally
        {
            // Sits in finally so the end line and elapsed time are traced even when the pipeline
            // throws.
            v_crono.Stop();
            System.Diagnostics.Trace.WriteLine($"<<< Fin endpoint: {httpContext.Request.Path}. // Tiempo transcurrido: {v_crono.Elapsed}");
        }
    }

    private bool PrimerTerminoDePathEs(PathString p_path, string p_termino)
    {
        // The comparison works by segment and ignores case: "/std/a" matches "/STD", but "/STDX/a"
        // does not.
        return p_path.StartsWithSegments(new PathString(p_termino), StringComparison.OrdinalIgnoreCase);
    }

    private PathString AñadirPrimerTermino(PathString p_path, string p_termino)
    {
        return new PathString(p_termino + p_path);
    }

    private PathString QuitarPrimerTermino(PathString p_path)
    {
        // Keeps the empty piece before the leading slash and drops the second piece. "/STD/api/x"
        // splits into "", "STD", "api" and "x" and rejoins as "/api/x"; "/STD" alone becomes an
        // empty path.
        string[] v_tramosDeRuta = p_path.Value.Split("/");
        if (v_tramosDeRuta.Length > 1)
        {
            v_tramosDeRuta = v_tramosDeRuta.Take(1).Concat(v_tramosDeRuta.TakeLast(v_tramosDeRuta.Length - 2)).ToArray();
        }
        return new PathString(string.Join("/", v_tramosDeRuta));
    }

    private (RouteEndpoint routeEndpoint, RouteValueDictionary valorResultante)? ObtenerEndpoint(PathString p_path, string p_metodo)
    {
        // Cast throws if any endpoint in the data source is not a RouteEndpoint.
        IEnumerable<RouteEndpoint>? v_endpoints = _endpointDataSource?.Endpoints.Cast<RouteEndpoint>();
        // Among matching endpoints, the one with the fewest parameters wins, then the lowest
        // Order. String values are unescaped and non-string values become null. With no match,
        // FirstOrDefault yields a tuple of nulls rather than null, which is why callers test
        // routeEndpoint; only a missing data source returns null.
        return v_endpoints?.Select(e =>
            {
                RouteValueDictionary v_valor = [];
                // An endpoint qualifies only if its HttpMethodMetadata lists the method, compared
                // with default string equality, and its raw template matches the path. Endpoints
                // without that metadata never qualify.
                return (e, e.Metadata.Any(m => m is HttpMethodMetadata metodo && metodo.HttpMethods.Contains(p_metodo)) &&
                    new TemplateMatcher(TemplateParser.Parse(e.RoutePattern.RawText), []).TryMatch(p_path, v_valor), v_valor);
            })
            .Where(e => e.Item2)
            .OrderBy(c => c.e.RoutePattern.Parameters.Count)
            .ThenBy(c => c.e.Order)
            .Select(e => (e.e, new RouteValueDictionary(e.v_valor.ToDictionary(p => p.Key, p => p.Value is string v_cadena ? Uri.UnescapeDataString(v_cadena) : null))))
            .FirstOrDefault();
    }
}
