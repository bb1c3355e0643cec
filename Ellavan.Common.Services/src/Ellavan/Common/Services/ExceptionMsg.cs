namespace Ellavan.Common.Services
{
    internal static class ExceptionMsg
    {
        public const string ThereIsANullListArgument = "There is a null list argument.";
    }
}
