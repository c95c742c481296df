/*
 * Guesses which authoring application produced an IFC model. It runs an ordered list of
 * case-insensitive regular expressions against the header's creating-application text first. Only
 * when that gives Unknown does it search the combined text of every IfcApplication entity in the
 * model. The first rule in the list that matches wins, so Tekla outranks ArchiCAD, ArchiCAD
 * outranks Revit, and the generic "exporter" rule comes last. ClassifyText is public, so any
 * string can be matched with the same rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace BIMModule.Helpers;

public static class IfcCreatorAppClassifier
{
    /// <summary>
    /// Order decides ties: text naming both Tekla and Revit classifies as Tekla. The Revit rule
    /// needs "autodesk revit" or "revit" as a whole word, so those letters inside a longer word do
    /// not match.
    /// </summary>
    private static readonly (IfcCreatorApp App, Regex Pattern)[] RulesInPriorityOrder =
    {
        // Put more specific aliases/vendors first when mixed exporters are used.
        (IfcCreatorApp.Tekla, new Regex(@"(?i)tekla", RegexOptions.Compiled)),
        (IfcCreatorApp.ArchiCAD, new Regex(@"(?i)archicad", RegexOptions.Compiled)),
        (IfcCreatorApp.Revit, new Regex(@"(?i)autodesk\s+revit|\brevit\b", RegexOptions.Compiled)),
        (IfcCreatorApp.Exporter, new Regex(@"(?i)exporter", RegexOptions.Compiled)),
    };

    public static IfcCreatorApp Classify(IfcStore model)
    {
        // Primary source is the creating-application string from the model header.
        string appText = model.Header.CreatingApplication.ToString();
        var appGuess = ClassifyText(appText);
        if (appGuess != IfcCreatorApp.Unknown)
        {
            return appGuess;
        }

        // If no known signature is found in the model header, inspect native IFC app entities.
        var appFromInstances = ClassifyFromModelApplications(model);
        if (appFromInstances != IfcCreatorApp.Unknown)
        {
            return appFromInstances;
        }

        return IfcCreatorApp.Unknown;
    }

    public static IfcCreatorApp ClassifyText(string? text)
    {
        // Null, empty or whitespace-only text returns Unknown before any pattern runs.
        if (string.IsNullOrWhiteSpace(text))
        {
            return IfcCreatorApp.Unknown;
        }

        foreach ((IfcCreatorApp app, Regex pattern) in RulesInPriorityOrder)
        {
            if (pattern.IsMatch(text))
            {
                return app;
            }
        }

        return IfcCreatorApp.Unknown;
    }

    private static IfcCreatorApp ClassifyFromModelApplications(IfcStore model)
    {
        var applications = model.Instances.OfType<Xbim.Ifc4.Interfaces.IIfcApplication>().ToList();

        if (applications.Count == 0)
        {
            return IfcCreatorApp.Unknown;
        }

        // Rules form the outer loop, so priority is decided across all applications together. For
        // example, applications [Revit, Tekla] classify as Tekla even though Revit is listed
        // first.
        foreach ((IfcCreatorApp app, Regex pattern) in RulesInPriorityOrder)
        {
            foreach (var application in applications)
            {
                string appSearchText = BuildApplicationSearchText(application);
                if (pattern.IsMatch(appSearchText))
                {
                    return app;
                }
            }
        }

        return IfcCreatorApp.Unknown;
    }

    /// <summary>
    /// Joins full name, identifier, version and the developer's name and description with single
    /// spaces, skipping null or blank values, so a pattern can match text from any of these fields.
    /// </summary>
    private static string BuildApplicationSearchText(Xbim.Ifc4.Interfaces.IIfcApplication application)
    {
        var parts = new List<string>();

        AppendPart(parts, application.ApplicationFullName);
        AppendPart(parts, application.ApplicationIdentifier);
        AppendPart(parts, application.Version);

        if (application.ApplicationDeveloper is not null)
        {
            AppendPart(parts, application.ApplicationDeveloper.Name);
            AppendPart(parts, application.ApplicationDeveloper.Description);
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Accepts any object and uses its ToString text, so attribute values of any type can be
    /// passed; values that are null or render as blank are left out.
    /// </summary>
    private static void AppendPart(List<string> parts, object? value)
    {
        if (value is null)
        {
            return;
        }

        var text = value.ToString();
        if (!string.IsNullOrWhiteSpace(text))
        {
            parts.Add(text!);
        }
    }
}
