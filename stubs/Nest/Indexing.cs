// Stands in for NEST 6's index, alias and document requests (NEST 6 is not served here): the members src/ calls.
// Mappings are taken and not kept.
using System;
using System.Collections.Generic;

namespace Nest
{
    public interface IExistsResponse
    {
        bool Exists { get; }
    }

    public class ExistsResponse : IExistsResponse
    {
        public ExistsResponse(bool exists)
        {
            Exists = exists;
        }

        public bool Exists { get; }
    }

    public class IndexExistsRequest
    {
        public IndexExistsRequest(Indices indices)
        {
            Indices = indices;
        }

        internal Indices Indices { get; }
    }

    public interface IAliases
    {
    }

    public interface IPromise<out TValue>
    {
    }

    public class AliasesDescriptor : IPromise<IAliases>
    {
        internal List<string> Names { get; } = new List<string>();

        public AliasesDescriptor Alias(string alias)
        {
            Names.Add(alias);
            return this;
        }
    }

    public class CreateIndexDescriptor
    {
        public CreateIndexDescriptor(string index)
        {
            IndexName = index;
        }

        internal string IndexName { get; private set; }

        internal List<string> AliasNames { get; } = new List<string>();

        public CreateIndexDescriptor Index(string index)
        {
            IndexName = index;
            return this;
        }

        public CreateIndexDescriptor Aliases(Func<AliasesDescriptor, IPromise<IAliases>> selector)
        {
            AliasNames.AddRange(((AliasesDescriptor)selector(new AliasesDescriptor())).Names);
            return this;
        }

        /// <summary>
        /// Here the selector is never called and nothing is kept, so no mapping goes with the index
        /// creation. Real NEST runs the selector and sends the resulting mappings.
        /// </summary>
        public CreateIndexDescriptor Mappings(Func<MappingsDescriptor, MappingsDescriptor> selector)
        {
            return this;
        }
    }

    public class MappingsDescriptor
    {
        public MappingsDescriptor Map<T>(Func<TypeMappingDescriptor<T>, TypeMappingDescriptor<T>> selector)
        {
            return this;
        }
    }

    public class TypeMappingDescriptor<T>
    {
        /// <summary>
        /// Does nothing here, whereas real NEST infers field mappings from the type's properties
        /// and mapping attributes.
        /// </summary>
        public TypeMappingDescriptor<T> AutoMap()
        {
            return this;
        }
    }

    public class AliasAddDescriptor
    {
        internal string AliasName { get; private set; }

        internal string IndexName { get; private set; }

        public AliasAddDescriptor Alias(string alias)
        {
            AliasName = alias;
            return this;
        }

        public AliasAddDescriptor Index(string index)
        {
            IndexName = index;
            return this;
        }
    }

    public class AliasExistsDescriptor : AliasAddDescriptor
    {
        public AliasAddDescriptor Name(string alias)
        {
            return Alias(alias);
        }
    }

    public class BulkAliasDescriptor
    {
        internal List<AliasAddDescriptor> Actions { get; } = new List<AliasAddDescriptor>();

        public BulkAliasDescriptor Add(Func<AliasAddDescriptor, AliasAddDescriptor> selector)
        {
            Actions.Add(selector(new AliasAddDescriptor()));
            return this;
        }
    }

    public class IndexDescriptor<T>
    {
        internal string IndexName { get; private set; }

        internal string TypeName { get; private set; }

        internal Type ClrType { get; private set; }

        internal string DocumentId { get; private set; }

        public IndexDescriptor<T> Index(string index)
        {
            IndexName = index;
            return this;
        }

        public IndexDescriptor<T> Type(string type)
        {
            TypeName = type;
            return this;
        }

        public IndexDescriptor<T> Type<TDocument>()
        {
            ClrType = typeof(TDocument);
            return this;
        }

        public IndexDescriptor<T> Id(string id)
        {
            DocumentId = id;
            return this;
        }
    }
}
