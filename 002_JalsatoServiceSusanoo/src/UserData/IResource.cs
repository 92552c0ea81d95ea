/*
 * Contract for a long-valued resource with a full flag and add, subtract and set operations.
 */
namespace Jalsato.Service.Susanoo.UserData
{
	public interface IResource
	{
		long Value { get; }

		bool IsFull { get; }

		long Add(long amount);

		void Subtract(long amount);

		long Set(long amount);
	}
}
