/// <summary>
/// The bases SessionTypes.ThreadAffineSession declares; they carry no members of their own.
/// </summary>
internal abstract class SessionBase<T>
{
}

internal interface ISessionItem
{
}

internal interface IResultSource<T>
{
}

internal interface IThreadAffine
{
}

internal interface ITrackable
{
}
