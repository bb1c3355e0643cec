/*
 * Serializable selector between a schema property's single-valued flag and its syntax.
 */
using System;

namespace Ellavan.ADA.Common.Configurations.Schema
{
    [Serializable]
    public enum SchemaPropertyAttributes
    {
        IsSingleValued,
        Syntax
    }
}
