/*
 * Stores JSON converter instances and appends them to the JsonSerializerOptions of the given
 * JsonOptions when Configura runs, keeping the order in which they were included.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeInyeccionDeConversoresJson: Inyecciones.Configuraciones.IOpcionesDeInyeccion, Inyecciones.Configuraciones.IOpcionesConfigurables<OpcionesDeInyeccionDeConversoresJson.IConfiguracion>
{
    public interface IConfiguracion
    {
        JsonConverter DameConversor();
    }

    private class Configuracion<T>: IConfiguracion where T: JsonConverter
    {
        public T Instancia { get; init; }

        public Configuracion(T p_instancia)
        {
            Instancia= p_instancia;
        }

        public JsonConverter DameConversor()
        {
            return Instancia;
        }
    }

    IList<IConfiguracion> Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.Configuraciones
    {
        get => configuraciones;
    }

    private IList<IConfiguracion> configuraciones= new List<IConfiguracion>();

    public void Quita<T>() where T: JsonConverter
    {
        // Matches on the generic argument used at inclusion: a converter included as its base type
        // is not removed by Quita of its own type, and the reverse holds too.
        foreach(var configuracion in configuraciones.Where(c => c is Configuracion<T>).ToList())
        {
            configuraciones.Remove(configuracion);
        }
    }

    public void Incluye<T>(T p_conversor) where T: JsonConverter
    {
        configuraciones.Add(new Configuracion<T>(p_conversor));
    }

    internal void Configura(JsonOptions p_opciones)
    {
        var opciones= p_opciones.JsonSerializerOptions;
        
        foreach(var configuracion in configuraciones)
        {
            // System.Text.Json uses the first converter in the collection whose CanConvert accepts
            // a type, so earlier inclusions take precedence over later ones.
            opciones.Converters.Add(configuracion.DameConversor());
        }
    }
}
