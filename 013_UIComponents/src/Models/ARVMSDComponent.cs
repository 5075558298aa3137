namespace UIComponents.Models
{
    /// <summary>
    /// Links an ARV code to one MSD supply of a set (ARVMSDComponents tab).
    /// </summary>
    public class ARVMSDComponent
    {
        public int ARVCode { get; set; }
        public int SetNumber { get; set; }
        public int MSDCode { get; set; }
    }
}
