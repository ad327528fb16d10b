/*
 * Hands the IMvcBuilder to the MVC options' Configura. The provider overload first gets those
 * options from an injection options provider, or creates them.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeMvc
{
    public static void ConfiguraMvc(this IMvcBuilder p_mvc, OpcionesDeInyeccionDeMvc p_opciones)
        => p_opciones.Configura(p_mvc);

    public static void ConfiguraMvc(this IMvcBuilder p_mvc, ProveedorDeOpcionesDeInyeccion p_opciones)
        => p_mvc.ConfiguraMvc(p_opciones.Mvc());

    public static OpcionesDeInyeccionDeMvc Mvc(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        // When Dame returns null, a default instance is created, handed to Asigna and returned.
        OpcionesDeInyeccionDeMvc? v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeMvc>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeInyeccionDeMvc();
            p_proveedor.Asigna<OpcionesDeInyeccionDeMvc>(v_opciones);
        }
        return v_opciones;
    }
}
