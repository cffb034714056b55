/*
 * Searches graphic names whenever the search text changes and lets the view pick up the outcome.
 * Each text change starts a background task that queries ManageGraphics, replaces the stored
 * result list and then raises SearchCompleted, so handlers should read SvgResults only after that
 * event. Errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using GraphicManager;
using Microsoft.Maui.Controls;
using CymeNia.Logging;

namespace BelneNor.ViewModels
{
    public class SvgSearchViewModel : ViewModel
    {
        private readonly ManageGraphics _manageGraphics;
        /// <summary>
        /// Fixed at construction; the search call receives its negation.
        /// </summary>
        private bool _showColorGraphics = false;
        private readonly object _sync = new object();
        private IEnumerable<string> _svgSearchResults = [];
        private ICommand _searchTextChangedCommand;

        public SvgSearchViewModel(ManageGraphics manageGraphics, bool showColorGraphics)
        {
            _manageGraphics = manageGraphics;
            _showColorGraphics = showColorGraphics;
        }

        /// <summary>
        /// Created on first read and reused afterwards; the view must pass TextChangedEventArgs as
        /// the command parameter.
        /// </summary>
        public ICommand SearchTextChangedCommand =>
            _searchTextChangedCommand ??= new Command<TextChangedEventArgs>(OnSearchTextChanged);

        public IEnumerable<string> SvgResults
        {
            get
            {
                lock (_sync)
                {
                    return _svgSearchResults;
                }
            }
        }

        private void OnSearchTextChanged(TextChangedEventArgs searchText)
        {
            try
            {
                lock (_sync)
                {
                    Task.Run(() =>
                    {
                        // Passes the newly typed text; the second argument is true when colour
                        // graphics are not shown.
                        IEnumerable<string> filteredSvgNames = _manageGraphics.GetFilesBySearchWordForExpressLabels(searchText.NewTextValue, !_showColorGraphics);
                        // Copied into a list so SvgResults holds computed names rather than a
                        // deferred query.
                        _svgSearchResults = filteredSvgNames.ToList();
                        this.SearchCompleted?.Invoke(this, EventArgs.Empty);
                    }).SafeFireAndForget(ex => ProxyLogger.Instance.Error(this.GetType(), ex, "Error when searching on text change.", nameof(OnSearchTextChanged)));
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(this.GetType(), ex, "Error when searching on text change.", nameof(OnSearchTextChanged));
            }
        }

        public event EventHandler<EventArgs> SearchCompleted;
    }
}
