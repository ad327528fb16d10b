/*
 * Repairs route values that still contain an encoded slash ("%2F") after routing. It matches the
 * raw request target against the chosen endpoint's route template, then fully unescapes the
 * matched values and writes them over the routed ones. It depends on routing having already set
 * the endpoint and RouteValues.
 */
namespace Dalrazo.Mvc.Middlewares;

public class MiddlewareDeDecodingCompleto
{
    private readonly RequestDelegate siguiente;

    public MiddlewareDeDecodingCompleto(RequestDelegate p_siguiente)
    {
        siguiente = p_siguiente;
    }

    public async Task InvokeAsync(HttpContext p_contexto)
    {
        if (p_contexto.Request.RouteValues.Any(v_valor => v_valor.Value is string v_valorCadena && v_valorCadena.Contains("%2F", StringComparison.OrdinalIgnoreCase)))
        {
            RouteValueDictionary v_valores = [];
            // RawTarget is the request target as received, with every escape still present, unlike
            // the partly decoded Request.Path.
            string? v_rutaCompleta = p_contexto.Features.Get<IHttpRequestFeature>()?.RawTarget;
            string pathBase = p_contexto.Features.Get<IHttpRequestFeature>()?.PathBase;
            if (!string.IsNullOrWhiteSpace(pathBase))
            {
                v_rutaCompleta = v_rutaCompleta[pathBase.Length..];
            }
            // The fragment and then the query string are cut off, so only the path is matched
            // against the template.
            v_rutaCompleta = v_rutaCompleta.Split("#")[0];
            v_rutaCompleta = v_rutaCompleta.Split("?")[0];
            TemplateMatcher v_comparadorDePlantilla = new(TemplateParser.Parse((p_contexto.GetEndpoint() as RouteEndpoint).RoutePattern.RawText), []);

            if (!v_comparadorDePlantilla.TryMatch(v_rutaCompleta, v_valores))
            {
                throw new Exception("La ruta no coincide con el endpoint");
            }

            foreach (KeyValuePair<string, object> v_valor in p_contexto.Request.RouteValues)
            {
                // Only values that hold "%2F" are replaced. For template "/{nombre}" and raw
                // "/a%2Fb%20c", the routed "a%2Fb c" becomes "a/b c".
                if (v_valor.Value is string v_valorCadena && v_valorCadena.Contains("%2F", StringComparison.OrdinalIgnoreCase))
                {
                    p_contexto.Request.RouteValues[v_valor.Key] = Uri.UnescapeDataString(v_valores[v_valor.Key] as string);
                }
            }
        }
        await siguiente(p_contexto);
    }
}
