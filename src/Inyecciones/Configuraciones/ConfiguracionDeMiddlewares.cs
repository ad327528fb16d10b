/*
 * Runs the middleware options' Configura against the IApplicationBuilder. The provider overload
 * first takes those options from a configuration options provider, creating default ones when none
 * exist.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeMiddlewares
{
    public static void ConfiguraMiddlewares(this IApplicationBuilder p_aplicacion, OpcionesDeConfiguracionDeMiddlewares p_opciones)
        => p_opciones.Configura(p_aplicacion);

    public static void ConfiguraMiddlewares(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
        => p_aplicacion.ConfiguraMiddlewares(p_opciones.Middlewares());

    public static OpcionesDeConfiguracionDeMiddlewares Middlewares(this ProveedorDeOpcionesDeConfiguracion p_proveedor)
    {
        // A null from Dame leads to a new default object. It is given to Asigna and returned, so
        // callers always receive an instance.
        OpcionesDeConfiguracionDeMiddlewares? v_opciones = p_proveedor.Dame<OpcionesDeConfiguracionDeMiddlewares>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeConfiguracionDeMiddlewares();
            p_proveedor.Asigna<OpcionesDeConfiguracionDeMiddlewares>(v_opciones);
        }
        return v_opciones;
    }
}
