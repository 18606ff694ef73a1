namespace obroza.Classes
{
    /// <summary>
    /// Values of User.MeasurementSystemId.
    /// </summary>
    public enum MeasurementSystem
    {
        Metric = 1,
        Imperial = 2
    }
}
