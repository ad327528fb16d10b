namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Keeps one options object for each options class of the family TFamilia.
/// </summary>
public abstract class ProveedorDeOpciones<TFamilia> where TFamilia: class
{
    private readonly Dictionary<Type, TFamilia> opciones= new();

    public T? Dame<T>() where T: class, TFamilia
    {
        return opciones.TryGetValue(typeof(T), out TFamilia? v_opciones) ? (T)v_opciones : null;
    }

    public void Asigna<T>(T p_opciones) where T: class, TFamilia
    {
        opciones[typeof(T)]= p_opciones;
    }
}
