/// <summary>
/// The counter settings' "level" (CounterSettingsParser reads it as a number, default 0).
/// UseLocal makes a run poll the per-container locks and skip at once when they are busy
/// (SingleInstanceGuard); any other level waits for them (SingleInstanceWaiter). Its number is
/// not in the tree: 0, the parser's default, is assumed.
/// </summary>
internal enum Concurrency
{
    UseLocal = 0
}
