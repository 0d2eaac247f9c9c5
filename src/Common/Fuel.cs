namespace VALNEBEX.Common
{
    /// <summary>
    /// Fuel type of the car, as PID 0151 reports it (SAE J1979 table, e.g. 1 petrol, 4 diesel).
    /// </summary>
    public class Fuel
    {
        public byte id { get; set; }
    }
}
