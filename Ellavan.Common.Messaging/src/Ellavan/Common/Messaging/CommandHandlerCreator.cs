/*
 * Subclasses supply a handler for each command; the response formatter defaults to
 * DefaultResponse.
 */
namespace Ellavan.Common.Messaging
{
    public abstract class CommandHandlerCreator
    {
        public abstract CommandHandler CreateCommandHandler( Command command );

        public virtual Response CreateResponseHandler( Command command ) 
        {
            return DefaultResponse.Create();
        }
    }
}
