/*
 * Adapts a T1 sink to accept T2 items: each Write converts through the ConvertTo delegate before
 * forwarding, and Flush is passed straight through.
 */
namespace SCMLib.Streams.Util.Filters
{
    public class OutputConverter<T1, T2> : IOutputConveyer<T2>
    {
        private readonly IOutputConveyer<T1> output;

        private readonly ConvertTo convert;

        public OutputConverter(IOutputConveyer<T1> output, ConvertTo cto)
        {
            this.output = output;
            this.convert = cto;
        }

        public delegate T1 ConvertTo(T2 tit);

        public void Write(T2 t)
        {
            this.output.Write(this.convert(t));
        }

        public void Flush()
        {
            this.output.Flush();
        }
    }
}
