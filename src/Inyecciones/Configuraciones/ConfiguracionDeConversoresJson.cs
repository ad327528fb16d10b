/*
 * Adds JSON converter settings to JsonOptions via the converter options' Configura. The provider
 * overload first looks those options up in an injection options provider, creating default ones if
 * needed.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeConversoresJson
{
    public static void ConfiguraConversoresJson(this JsonOptions p_opcionesJson, OpcionesDeInyeccionDeConversoresJson p_opciones)
        => p_opciones.Configura(p_opcionesJson);

    public static void ConfiguraConversoresJson(this JsonOptions p_opcionesJson, ProveedorDeOpcionesDeInyeccion p_opciones)
        => p_opcionesJson.ConfiguraConversoresJson(p_opciones.ConversoresJson());

    public static OpcionesDeInyeccionDeConversoresJson ConversoresJson(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        // On a null from Dame, a default options object is built, stored with Asigna and returned,
        // so the result is never null.
        OpcionesDeInyeccionDeConversoresJson? v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeConversoresJson>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeInyeccionDeConversoresJson();
            p_proveedor.Asigna<OpcionesDeInyeccionDeConversoresJson>(v_opciones);
        }
        return v_opciones;
    }
}
