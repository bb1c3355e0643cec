/*
 * Creates tracers by building a name for each scope and passing it to the creation policy. A
 * common main tracer gets an empty name and a common context tracer gets the context unchanged.
 * Container names start with the container's Guid, and item names add the item's name after
 * directory separators in it are turned into underscores and then formatted. Context variants
 * append '_' and the context, so container id G with context "x" gives "G_x".
 */
using System;
using System.IO;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Tracer.Factory;

internal sealed class TracerFactory : ITracerFactory
{
    private readonly ICreationPolicy<string, ITracer> tracerCreationPolicy;

    public TracerFactory(ICreationPolicy<string, ITracer> tracerCreationPolicy)
    {
        this.tracerCreationPolicy = tracerCreationPolicy ?? throw new ArgumentNullException("tracerCreationPolicy");
    }

    public ITracer GetCommonMainTracer()
    {
        // The empty string is the name for the main tracer of the common scope.
        return this.tracerCreationPolicy.Create(string.Empty);
    }

    public ITracer GetCommonContextTracer(string context)
    {
        return this.tracerCreationPolicy.Create(context);
    }

    public ITracer GetContainerMainTracer(ContainerKey container)
    {
        return this.tracerCreationPolicy.Create(container.Id.ToString());
    }

    public ITracer GetContainerContextTracer(ContainerKey container, string context)
    {
        return this.tracerCreationPolicy.Create(container.Id.ToString() + '_' + context);
    }

    public ITracer GetItemMainTracer(ItemKey item)
    {
        // The item name is sanitized before formatting, so a name such as "a/b" reaches the format
        // as "a_b".
        return this.tracerCreationPolicy.Create(item.Container.Id.ToString() + FormatItemName(SanitizeName(item.Name)));
    }

    public ITracer GetItemContextTracer(ItemKey item, string context)
    {
        return this.tracerCreationPolicy.Create(string.Concat(new object[]
        {
            item.Container.Id.ToString(),
            FormatItemName(SanitizeName(item.Name)),
            '_',
            context
        }));
    }

    private static string FormatItemName(string name)
    {
        // The item name is put into a format string from ServiceKeys.Get, and the result is added
        // straight after the container id.
        return string.Format(ServiceKeys.Get(325063456), name);
    }

    private static string SanitizeName(string name)
    {
        // On platforms where both separator characters are the same, the second Replace changes
        // nothing.
        return name.Replace(Path.DirectorySeparatorChar, '_').Replace(Path.AltDirectorySeparatorChar, '_');
    }
}
