namespace CMControlLibrary
{
    /// <summary>
    /// A site with its share of the occupancy, as managed by <see cref="VMSiteOccupancy{T}"/>.
    /// </summary>
    public interface IVMOccupant
    {
        string Site { get; set; }

        double Occupancy { get; set; }
    }
}
