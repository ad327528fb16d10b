/*
 * Records filter types and registers each as a global MVC filter when Configura runs, in the order
 * they were included.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeInyeccionDeFiltros: Inyecciones.Configuraciones.IOpcionesDeInyeccion, Inyecciones.Configuraciones.IOpcionesConfigurables<OpcionesDeInyeccionDeFiltros.IConfiguracion>
{
    public interface IConfiguracion
    {
        Type DameFiltro();
    }

    /// <summary>
    /// Carries only the type; no filter instance is created here.
    /// </summary>
    private class Configuracion<T>: IConfiguracion  where T: IFilterMetadata
    {
        public Configuracion()
        { }

        public Type DameFiltro()
        {
            return typeof(T);
        }
    }

    IList<IConfiguracion> Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.Configuraciones
    {
        get => configuraciones;
    }

    private IList<IConfiguracion> configuraciones= new List<IConfiguracion>();

    public void Quita<T>() where T: IFilterMetadata
    {
        // Exact closed-type match; removes every entry for T, including duplicates.
        foreach(var configuracion in configuraciones.Where(c => c is Configuracion<T>).ToList())
        {
            configuraciones.Remove(configuracion);
        }
    }

    public void Incluye<T>() where T: IFilterMetadata
    {
        configuraciones.Add(new Configuracion<T>());
    }

    internal void Configura(MvcOptions p_opciones)
    {
        foreach(var configuracion in configuraciones)
        {
            // AddService resolves the filter from the dependency injection container when it is
            // used, so each included type must itself be registered as a service.
            p_opciones.Filters.AddService(configuracion.DameFiltro());
        }
    }
}
