/*
 * A typed value wrapper as BoxFactory makes them: each kind has a TypeKey, reads and sets its
 * value as an object, clones itself and takes over another wrapper's value by its TypeKey. The
 * declared type records the type the value was given as, when it differs from the wrapper's own.
 */
using System;

internal abstract class ValueBase
{
	private Type declaredType;

	public Type GetDeclaredType()
	{
		return this.declaredType;
	}
	public void SetDeclaredType(Type type)
	{
		this.declaredType = type;
	}
	public abstract object Value();
	public abstract void Value(object input);
	public abstract ValueBase Clone();
	public abstract int TypeKey();
	public abstract ValueBase CopyFrom(ValueBase other);
}
