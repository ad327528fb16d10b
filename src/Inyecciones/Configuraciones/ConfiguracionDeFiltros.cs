/*
 * Applies filter options to MvcOptions through their Configura. The provider overload first gets
 * those options from an injection options provider, with defaults created on first use.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeFiltros
{
    public static void ConfiguraFiltros(this MvcOptions p_opcionesMvc, OpcionesDeInyeccionDeFiltros p_opciones)
        => p_opciones.Configura(p_opcionesMvc);

    public static void ConfiguraFiltros(this MvcOptions p_opcionesMvc, ProveedorDeOpcionesDeInyeccion p_opciones)
        => p_opcionesMvc.ConfiguraFiltros(p_opciones.Filtros());

    public static OpcionesDeInyeccionDeFiltros Filtros(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        // If Dame has nothing, a default instance is created, passed to Asigna and returned to the
        // caller.
        OpcionesDeInyeccionDeFiltros? v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeFiltros>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeInyeccionDeFiltros();
            p_proveedor.Asigna<OpcionesDeInyeccionDeFiltros>(v_opciones);
        }
        return v_opciones;
    }
}
