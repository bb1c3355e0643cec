/*
 * Declares a yes-or-no check of whether a given Version is accepted.
 */
#region Using directives

using System;
using Ellavan.AuditCore.Services;


#endregion


namespace Ellavan.Common.DcLib
{
public interface IIxdevoVersionValidator
{
    bool IsValid(Version vers);
}

}
