// Stands in for Telerik UI for Blazor (commercial, not served): the TelerikMap child components.
// They render nothing themselves; each MapLayer registers with the enclosing TelerikMap (a cascading value),
// and a marker tooltip template registers with its MapLayer, and the map lists the markers.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>Holds the MapLayer components of a TelerikMap.</summary>
public class MapLayers : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>One layer of a TelerikMap: tiles, or markers placed from Data items.</summary>
public class MapLayer : ComponentBase, IDisposable
{
    private IEnumerable? _shownData;
    private string? _shownTitleField;
    private MapLayersType? _shownType;

    [CascadingParameter] private TelerikMap? Map { get; set; }

    [Parameter] public MapLayersType? Type { get; set; }
    [Parameter] public string? Attribution { get; set; }
    [Parameter] public string[]? Subdomains { get; set; }
    [Parameter] public string? UrlTemplate { get; set; }
    /// <summary>The marker items.</summary>
    [Parameter] public IEnumerable? Data { get; set; }
    /// <summary>Name of the item property holding [latitude, longitude].</summary>
    [Parameter] public string? LocationField { get; set; }
    /// <summary>Name of the item property holding the marker title.</summary>
    [Parameter] public string? TitleField { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal RenderFragment<MapMarkerTooltipTemplateContext>? TooltipTemplate { get; private set; }

    protected override void OnInitialized()
    {
        Remember();
        Map?.AddLayer(this);
    }

    protected override void OnParametersSet()
    {
        // The map rendered before this layer got its new parameters; have it render again only when
        // what it shows changed (re-rendering it sets these same parameters again).
        if (!ReferenceEquals(_shownData, Data) || _shownTitleField != TitleField || _shownType != Type)
        {
            Remember();
            Map?.LayerChanged();
        }
    }

    private void Remember() => (_shownData, _shownTitleField, _shownType) = (Data, TitleField, Type);

    internal void SetTooltipTemplate(RenderFragment<MapMarkerTooltipTemplateContext>? template, bool firstTime)
    {
        TooltipTemplate = template;
        if (firstTime)
        {
            Map?.LayerChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<MapLayer>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    public void Dispose() => Map?.RemoveLayer(this);
}

/// <summary>Marker settings of a Marker MapLayer.</summary>
public class MapLayerMarkerSettings : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>The tooltip of the markers of its MapLayer.</summary>
public class MapLayerMarkerSettingsTooltip : ComponentBase
{
    private bool _registered;

    [CascadingParameter] private MapLayer? Layer { get; set; }

    [Parameter] public RenderFragment<MapMarkerTooltipTemplateContext>? Template { get; set; }

    protected override void OnParametersSet()
    {
        Layer?.SetTooltipTemplate(Template, firstTime: !_registered);
        _registered = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}

/// <summary>What a marker tooltip template gets: the marker's data item.</summary>
public class MapMarkerTooltipTemplateContext
{
    public object DataItem { get; set; } = default!;
}
