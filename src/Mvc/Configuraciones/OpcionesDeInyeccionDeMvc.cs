/*
 * Queues delegates that customise the IMvcBuilder and runs them in inclusion order once Configura
 * receives the builder. Entries can only be added here; removal goes through the interface's live
 * Configuraciones list.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeInyeccionDeMvc: Inyecciones.Configuraciones.IOpcionesDeInyeccion, Inyecciones.Configuraciones.IOpcionesConfigurables<OpcionesDeInyeccionDeMvc.IConfiguracion>
{
    public interface IConfiguracion
    {
        void Configura(IMvcBuilder p_mvc);
    }

    private class Configuracion: IConfiguracion
    {
        private readonly Action<IMvcBuilder> opciones;

        public Configuracion(Action<IMvcBuilder> p_opciones)
        {
            opciones= p_opciones;
        }

        public void Configura(IMvcBuilder p_mvc)
        {
            // A null delegate throws only at this point, not when it is included.
            opciones(p_mvc);
        }
    }

    IList<IConfiguracion> Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.Configuraciones
    {
        get => configuraciones;
    }

    private IList<IConfiguracion> configuraciones= new List<IConfiguracion>();

    public void Incluye(Action<IMvcBuilder> p_opciones)
    {
        configuraciones.Add(new Configuracion(p_opciones));
    }

    internal void Configura(IMvcBuilder p_mvcBuilder)
    {
        foreach(var configuracion in configuraciones)
        {
            configuracion.Configura(p_mvcBuilder);
        }
    }
}
