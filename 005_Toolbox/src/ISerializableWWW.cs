/// <summary>
/// A download whose loaded value can be kept as a file: ToBytes writes it, ParseBytes reads it back.
/// </summary>
public interface ISerializableWWW
{
	byte[] ToBytes(object pTarget);
	object ParseBytes(byte[] vBytes);
}
