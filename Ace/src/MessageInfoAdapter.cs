/*
 * Presents one row of a binary index as message info. It decodes the row's header at construction
 * and builds the attribute and property collections only when they are first requested. Each
 * collection is held through a WeakReference, so it can be collected and is rebuilt on the next
 * access.
 */
using System;
using System.Threading;
using Ace;

internal sealed class MessageInfoAdapter : IMessageInfo {
	private readonly BinaryIndex index;
	private readonly HeaderInfo header;
	private readonly WeakReference attributesCache = new WeakReference(null);
	private readonly WeakReference propertiesCache = new WeakReference(null);

	internal MessageInfoAdapter(BinaryIndex index, int row) {
		this.index = index;
		header = new HeaderInfo(index.GetRow(row));
	}

	string IMessageInfo.Id {
		get {
			// The identifier string sits in the row named by the header's end index.
			return index.GetRow(header.GetEndIndex()).ReadString();
		}
	}

	IAttributeCollection IMessageInfo.Attributes {
		get {
			var gate = attributesCache;
			// The WeakReference itself serves as the lock, so concurrent callers build at most one
			// collection while it is alive.
			Monitor.Enter(gate);
			try {
				var attributes = attributesCache.Target as IAttributeCollection;
				if (attributes == null) {
					attributes = CreateAttributes();
					attributesCache.Target = attributes;
				}
				return attributes;
			}
			finally {
				Monitor.Exit(gate);
			}
		}
	}

	IPropertyInfoCollection IMessageInfo.Properties {
		get {
			var gate = propertiesCache;
			Monitor.Enter(gate);
			try {
				var properties = propertiesCache.Target as IPropertyInfoCollection;
				if (properties == null) {
					properties = CreateProperties();
					propertiesCache.Target = properties;
				}
				return properties;
			}
			finally {
				Monitor.Exit(gate);
			}
		}
	}

	private AttributeMap CreateAttributes() {
		AttributeMap attributes = new AttributeMap();
		attributes.WithSource(header.GetTable().Text);
		int start = header.GetStartIndex();
		// A start index of 0 means no column is attached, so fixed kind and key strings are used.
		if (start == 0) {
			attributes.WithKind(StringTable.Get(868784538));
			attributes.WithKey(StringTable.Get(868784530));
		}
		else {
			attributes.WithKind(StringTable.Get(868784519));
			IFieldAccessor accessor;
			var column = new ColumnDescriptor(index.GetRow(start));
			accessor = column.CreateColumnReader(index);
			attributes.WithKey(accessor.GetName(index));
		}
		return attributes;
	}

	private IPropertyInfoCollection CreateProperties() {
		HeaderInfo info = header;
		int start = info.GetStartIndex();
		if (start == 0)
			return default(PropertyInfoList);
		ColumnDescriptor column = new ColumnDescriptor(index.GetRow(start));
		FieldKind kind = column.Kind();
		switch (kind) {
		case FieldKind.Structure: return new PropertyCollection(index, column.DataOffset());
		case FieldKind.Union: return new PropertyInfoCollection2(index, column.DataOffset());
		}
		return default(PropertyInfoList);
	}
}
