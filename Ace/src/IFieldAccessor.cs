/// <summary>
/// What a column of the structured driver tells about itself: its attributes, its type name and
/// its highest index.
/// </summary>
internal interface IFieldAccessor
{
    void Populate(BinaryIndex index, AttributeMap attributes);

    string GetName(BinaryIndex index);

    int GetIndex(BinaryIndex index);
}
