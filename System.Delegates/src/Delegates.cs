/*
 * Declares internal delegate types in the System namespace; LinqAction returns nothing, LinqFunc
 * returns TResult, and each takes up to four arguments.
 */
namespace System
{
	delegate void LinqAction();
	delegate void LinqAction<T1, T2>(T1 arg1, T2 arg2);
	delegate void LinqAction<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
	delegate void LinqAction<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
	/// <summary>
	/// Each LinqFunc is a distinct type, told apart by its number of type parameters.
	/// </summary>
	delegate TResult LinqFunc<TResult>();
	delegate TResult LinqFunc<T, TResult>(T a);
	delegate TResult LinqFunc<T1, T2, TResult>(T1 arg1, T2 arg2);
	delegate TResult LinqFunc<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
	delegate TResult LinqFunc<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
