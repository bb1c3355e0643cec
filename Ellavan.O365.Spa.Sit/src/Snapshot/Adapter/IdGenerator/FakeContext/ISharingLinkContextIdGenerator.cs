/*
 * Makes an int id from a sharing-link context; because the parameter is contravariant, a generator
 * for a base context type also serves derived types.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext {
    public interface ISharingLinkContextIdGenerator<in TContext> {
        int GenerateIdFromSharingLink( TContext context );
    }
}
