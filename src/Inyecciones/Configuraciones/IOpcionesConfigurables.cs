namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Options that hold a list of configurations.
/// </summary>
public interface IOpcionesConfigurables<T>
{
    IList<T> Configuraciones { get; }

    void IncluyeConfiguracion(T p_configuracion)
    {
        Configuraciones.Add(p_configuracion);
    }

    void QuitaConfiguraciones<TX>()
    {
        QuitaConfiguraciones(typeof(TX));
    }

    /// <summary>
    /// Removes every configuration whose type is p_tipo or assignable to it.
    /// </summary>
    void QuitaConfiguraciones(Type p_tipo)
    {
        foreach(var v_configuracion in Configuraciones.Where(c => c!.GetType().IsAssignableTo(p_tipo)).ToList())
        {
            Configuraciones.Remove(v_configuracion);
        }
    }
}
