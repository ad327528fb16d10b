/*
 * Holds one element count, Cantidad, which defaults to 100.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesFiltroMaximoElementos
{
    public int Cantidad { get; set; }= 100;
}
