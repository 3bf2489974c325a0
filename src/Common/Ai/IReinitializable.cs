/*
 * Lets an object be set up again in place, with one generic interface for each argument count from
 * zero to six. A type may implement several of these counts side by side, since each interface has
 * its own Reinitialize signature.
 */
namespace SongsOfConquest.Common.Ai
{
	public interface IReinitializable
	{
		void Reinitialize();
	}

	public interface IReinitializable<T1>
	{
		void Reinitialize(T1 t1);
	}

	public interface IReinitializable<T1, T2>
	{
		void Reinitialize(T1 t1, T2 t2);
	}

	public interface IReinitializable<T1, T2, T3>
	{
		void Reinitialize(T1 t1, T2 t2, T3 t3);
	}

	public interface IReinitializable<T1, T2, T3, T4>
	{
		void Reinitialize(T1 t1, T2 t2, T3 t3, T4 t4);
	}

	public interface IReinitializable<T1, T2, T3, T4, T5>
	{
		void Reinitialize(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5);
	}

	public interface IReinitializable<T1, T2, T3, T4, T5, T6>
	{
		void Reinitialize(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6);
	}
}
