namespace Dalrazo.Inyecciones.Configuraciones;

/// <summary>
/// Options applied while the services are registered (OpcionesDeInyeccionDe*).
/// </summary>
public interface IOpcionesDeInyeccion
{
}
