namespace TorteZa.Interfaces
{
    // Interface for views with counted bounds
    public interface IMeasureCountable
    {
        /// <summary>
        /// Both have setters so that IMeasureService.Measure can store the counted bounds on the
        /// view.
        /// </summary>
        double CountedWidth { get; set; }
        double CountedHeight { get; set; }
    }
}
