namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Options applied while the application pipeline is built (OpcionesDeConfiguracionDe*).
/// </summary>
public interface IOpcionesDeConfiguracion
{
}
