// Which flag table SaveData reads or writes: the global flags kept in common data, or the
// local flags kept in the save slot.
public enum FlagType
{
	Global,
	Local
}
