/*
 * Declares a generic contract for types that return a T from Clone.
 */
namespace CymeTec
{
	public interface CMIClone<T>
	{
		T Clone();
	}
}
