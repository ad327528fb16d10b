namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Options that hold at most one configuration.
/// </summary>
public interface IOpcionesConfigurablesUnicas<T>
{
    T Configuracion { get; set; }
}
