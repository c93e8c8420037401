using System;

/*
 * A new message of a type: its head and tail bytes (no rows, Count = 0; no bytes for a type
 * without a layout), zeroed, then the type's triggers run on them, as they do after every resize,
 * so that the fields the driver computes (codes, lengths) hold their values from the start.
 */
internal sealed partial class BitRecord
{
    internal BitRecord(MessageFactory factory, int typeId)
        : this(factory, typeId, NewData(factory.GetDriver(), typeId))
    {
        if (this.header.TriggerRef != 0)
        {
            this.ApplyTriggers(factory.GetDriver().ReadRecord(this.header.TriggerRef), 0);
        }
    }

    private static byte[] NewData(TableReader reader, int typeId)
    {
        ByteStreamReader definition = reader.ReadRecord(reader.GetTypeEntry(typeId).DefinitionRef);
        if (definition.ReadInt32() == 0)
        {
            return new byte[0];
        }
        RecordHeader layout = new RecordHeader(definition);
        return new byte[layout.FirstIndex + layout.ThirdIndex];
    }
}
