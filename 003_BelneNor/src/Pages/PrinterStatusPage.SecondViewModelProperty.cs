/*
 * Adds the get-only view-model property to the partial PrinterStatusPage page class.
 */
using System.Text.Json;
using BelneNor.BaseClasses;
using BelneNor.Interfaces;
using BelneNor.Services;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using CymeNia.Common.Interfaces;
using CymeNia.Common.LabelEditorData;
using CymeNia.Common.MonitoringEngine;
using SharedCommonUtilities.DeviceType;
using static CymeNia.Common.LabelEditorData.StatusData;

namespace BelneNor.Pages;

public partial class PrinterStatusPage : BaseContentPage
{
	/// <summary>
	/// Only a constructor or initializer can assign this, so the page holds one view-model
	/// reference for its lifetime.
	/// </summary>
	public PrinterStatusViewModel ViewModel { get; }
}
