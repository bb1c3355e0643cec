namespace Ellavan.ADA.Common.EventFileEngine
{
    public interface IEllaVanFileConverter
    {
        /// <summary>
        /// Converts the file at the given name into a EllaVanEventFile object.
        /// </summary>
        EllaVanEventFile ConvertToEllaVanFile(string fileName);
    }
}
