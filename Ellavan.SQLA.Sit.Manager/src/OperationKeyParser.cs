/*
 * Turns a command-line style argument array into operation keys. Arguments are skipped until the
 * marker string appears. After it, each tag argument claims the next one, two or three arguments
 * to build a common, container or item key. A group that fails validation is dropped without
 * error, and only its tag is used up, so the arguments after it are checked again as possible
 * tags. The parse runs once, on the first GetOperationKeys call, and the same list is returned
 * after that.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;

internal sealed class OperationKeyParser
{
    private enum ParseState
    {
        WaitingForMarker = 1,
        ReadingKeys = 2
    }

    /// <summary>
    /// Not null-checked; a null array throws on Length at the first GetOperationKeys call.
    /// </summary>
    private readonly string[] arguments;

    /// <summary>
    /// Stays null until the first parse; callers share the cached list, so any change one makes is
    /// seen by the others.
    /// </summary>
    private List<OperationKey> operationKeys;

    public OperationKeyParser(string[] arguments)
    {
        this.arguments = arguments;
    }

    public List<OperationKey> GetOperationKeys()
    {
        if (this.operationKeys == null)
        {
            this.operationKeys = this.ParseOperationKeys();
        }

        return this.operationKeys;
    }

    private List<OperationKey> ParseOperationKeys()
    {
        int index;
        List<OperationKey> keys;
        // The state only moves forward; once reading keys, a later marker is just an argument that
        // matches no tag and is ignored.
        ParseState state = ParseState.WaitingForMarker;
        keys = new List<OperationKey>();
        for (index = 0; index < this.arguments.Length; index++)
        {
            switch (state)
            {
                case ParseState.WaitingForMarker:
                    if (!(this.arguments[index] == ServiceKeys.Get(325066304)))
                    {
                        continue;
                    }

                    // The marker itself is consumed, so key parsing starts with the argument after
                    // it.
                    state = ParseState.ReadingKeys;
                    continue;
                case ParseState.ReadingKeys:
                    break;
                default:
                    continue;
            }

            // Tags are matched by exact, case-sensitive string equality; any argument that matches
            // no tag is skipped.
            if (this.arguments[index] == ServiceKeys.Get(325066317))
            {
                CommonOperationKey commonKey;
                if (this.TryParseCommonKey(ref index, out commonKey))
                {
                    keys.Add(commonKey);
                }
            }
            else if (this.arguments[index] == ServiceKeys.Get(325066431))
            {
                ContainerOperationKey containerKey;
                if (this.TryParseContainerKey(ref index, out containerKey))
                {
                    keys.Add(containerKey);
                }
            }
            else
            {
                ItemOperationKey itemKey;
                if (this.arguments[index] == ServiceKeys.Get(325066412) && this.TryParseItemKey(ref index, out itemKey))
                {
                    keys.Add(itemKey);
                }
            }
        }

        return keys;
    }

    /// <summary>
    /// On success index points at the last consumed argument and the loop's increment moves past
    /// it, e.g. for [marker, tag, "op", next], index goes from 1 to 2 and the loop resumes at 3; on
    /// failure index is left alone.
    /// </summary>
    private bool TryParseCommonKey(ref int index, out CommonOperationKey key)
    {
        if (index + 1 < this.arguments.Length && this.TryCreateCommonKey(this.arguments[index + 1], out key))
        {
            index = index + 1;
            return true;
        }

        key = null;
        return false;
    }

    private bool TryCreateCommonKey(string operationName, out CommonOperationKey key)
    {
        string name;
        if (this.TryParseName(operationName, out name))
        {
            key = new CommonOperationKey(name);
            return true;
        }

        key = null;
        return false;
    }

    private bool TryParseContainerKey(ref int index, out ContainerOperationKey key)
    {
        // Needs two arguments after the tag: the container id, then the operation name.
        if (index + 2 < this.arguments.Length && this.TryCreateContainerKey(this.arguments[index + 1], this.arguments[index + 2], out key))
        {
            index = index + 2;
            return true;
        }

        key = null;
        return false;
    }

    private bool TryCreateContainerKey(string containerId, string operationName, out ContainerOperationKey key)
    {
        Guid id;
        string name;
        if (this.TryParseId(containerId, out id) && this.TryParseName(operationName, out name))
        {
            key = new ContainerOperationKey(name, new ContainerKey(id));
            return true;
        }

        key = null;
        return false;
    }

    private bool TryParseItemKey(ref int index, out ItemOperationKey key)
    {
        // Needs three arguments after the tag: the container id, the item name and the operation
        // name, in that order.
        if (index + 3 < this.arguments.Length && this.TryCreateItemKey(this.arguments[index + 1], this.arguments[index + 2], this.arguments[index + 3], out key))
        {
            index = index + 3;
            return true;
        }

        key = null;
        return false;
    }

    private bool TryCreateItemKey(string containerId, string itemName, string operationName, out ItemOperationKey key)
    {
        Guid id;
        string parsedItemName;
        string name;
        if (this.TryParseId(containerId, out id) && this.TryParseItemName(itemName, out parsedItemName) && this.TryParseName(operationName, out name))
        {
            // The item's own id is always Guid.Empty here; only its name and container id come
            // from the arguments.
            key = new ItemOperationKey(name, new ItemKey(Guid.Empty, parsedItemName, new ContainerKey(id)));
            return true;
        }

        key = null;
        return false;
    }

    /// <summary>
    /// Rejects null, empty and whitespace-only names; any other value is kept as given, without
    /// trimming.
    /// </summary>
    private bool TryParseName(string value, out string name)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            name = null;
            return false;
        }

        name = value;
        return true;
    }

    private bool TryParseId(string value, out Guid id)
    {
        // One placeholder string maps to Guid.Empty; anything else must pass Guid.TryParse.
        if (value == ServiceKeys.Get(325066392))
        {
            id = Guid.Empty;
            return true;
        }

        return Guid.TryParse(value, out id);
    }

    private bool TryParseItemName(string value, out string name)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            name = null;
            return false;
        }

        // The same placeholder that stands for an empty id stands here for an empty item name; it
        // is tested only after the whitespace check.
        if (value == ServiceKeys.Get(325066392))
        {
            name = string.Empty;
            return true;
        }

        name = value;
        return true;
    }

    /// <summary>
    /// Exposes the marker so callers can build argument arrays this parser will accept.
    /// </summary>
    public static string GetCommonMarker()
    {
        return ServiceKeys.Get(325066304);
    }
}
