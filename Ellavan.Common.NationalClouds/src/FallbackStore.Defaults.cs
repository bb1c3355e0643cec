// Written from its callers (NationalCloudsConfigReader): the default store of FallbackStore<T>,
// one XML file per value opened with the default sharing.
internal sealed partial class FallbackStore<T>
{
	public FallbackStore()
		: this(new FileStore2<T>(FileStore2<T>.DefaultStore, FileStore2<T>.DefaultFileShare))
	{
	}
}
