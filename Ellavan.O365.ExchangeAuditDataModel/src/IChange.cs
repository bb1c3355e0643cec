/*
 * Contract for one audited change. Subject and both lists have getters only, so callers fill the
 * returned objects instead of replacing them.
 */
namespace Ellavan.O365.ExchangeAuditDataModel
{
    using System;
    using System.Collections.Generic;

    public interface IChange
    {
        ActionType Action { get; set; }
        string ObjectPath { get; set; }
        string ObjectType { get; set; }
        string Name { get; set; }
        Subject Subject { get; }
        List<ChangeDetail> ChangeDetails { get; }
        List<ChangeObjectProperty> ObjectProperties { get; }
        Guid DuplicateId { get; set; }
    }
}
