/*
 * A window that shows a log file from its last service start-up marker onward, lets the user
 * search it and saves the lines shown. The constructor loads the lines into LogLines, which the
 * list box binds to. On each search-box change, FindAll rebuilds the list of matching row indexes;
 * FindNext and FindPrev cycle through that list, and GoTo scrolls to and selects the row. The
 * search text is also kept in the static SearchBoxText, which ErrorColorConverter reads to colour
 * rows. Because that property is static, every open LogReader window shares one search text for
 * colouring.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for LogReader.xaml
    /// </summary>
    public partial class LogReader : Window
    {
        private string _filePath;
        public ObservableCollection<string> LogLines { get; set; } = new ObservableCollection<string>();
        private List<int> _searchIndexes = new List<int>();
        /// <summary>
        /// Holds a row index in the list box, not a position in _searchIndexes. FindNext and
        /// FindPrev look that row up in _searchIndexes.
        /// </summary>
        private int _currentSearchIndex = 0;
        public static string SearchBoxText { get; set; } = "";

        public LogReader( string fileName)
        {
            _filePath = fileName;
            InitializeComponent();
            TitleWindow.Title = _filePath;
            listbox.ItemsSource = LogLines;
            UpdateLogContentListBox("");
            SizeChanged += LogReader_SizeChanged;            
        }
        private void LogReader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Keeps only lines containing filter, using an ordinal, case-sensitive match; the empty
        /// default keeps every line. Splitting on "\n" and then removing "\r" means CRLF files show
        /// no trailing carriage return.
        /// </summary>
        private void UpdateLogContentListBox(string filter = "")
        {
            var lines = GetLastInit(_filePath).Split("\n").Where(l => l.Contains(filter)).ToList();
            foreach(var line in lines)
            {
                LogLines.Add(line.Replace("\r",""));
            }
        }

        /// <summary>
        /// Matches every row case-insensitively by lower-casing both sides, so an empty search box
        /// matches all rows. Resetting ItemsSource regenerates the rows, so the colour converter
        /// runs again with the new SearchBoxText.
        /// </summary>
        private void FindAll(object sender, TextChangedEventArgs e)
        {
            SearchBoxText = SearchBox.Text;
            List<int> l = new List<int>();
            for (int i=0; i < listbox.Items.Count; i++)
            {
                object item = listbox.Items[i];
                if (item.ToString().ToLower().Contains(SearchBox.Text.ToLower()))
                {
                    l.Add(i);
                }
            }

            _searchIndexes = l;
            // With no matches, FirstOrDefault gives 0, so the cursor sits on row 0.
            _currentSearchIndex = l.FirstOrDefault();
            listbox.ItemsSource = null;
            listbox.ItemsSource = LogLines;
            listbox.UpdateLayout();
        }

        private void FindNext(object sender, RoutedEventArgs e)
        {
            var target = -1;

            // Finds the cursor inside the match list. If the current row is not a match (-1) or is
            // the last match, it wraps to the first match. For example, with matches [3, 8, 15],
            // row 8 goes to 15 and row 15 goes to 3.
            int current = _searchIndexes.FindIndex(i => i == _currentSearchIndex);
            if (current != -1 && current < _searchIndexes.Count() - 1)
            {
                target = _searchIndexes[current + 1];
            }

            if (target != -1)
            {
                GoTo(target);
            }
            else
            {
                GoTo(_searchIndexes.FirstOrDefault());
            }
        }

        private void FindPrev(object sender, RoutedEventArgs e)
        {
            int target = -1;

            // Steps back one match. At the first match, or when the row is not a match, it wraps
            // to the last one. For example, with matches [3, 8, 15], row 3 goes to 15.
            int current = _searchIndexes.FindIndex(i => i == _currentSearchIndex); 
            if (current > 0)
            {
                target = _searchIndexes[current - 1];
            }

            if (target != -1)
            {
                GoTo(target);
            }
            else
            {
                GoTo(_searchIndexes.LastOrDefault());
            }
        }

        /// <summary>
        /// Scrolls first, then moves the cursor and sets SelectedIndex, which also highlights the
        /// row.
        /// </summary>
        private void GoTo(int index)
        {
            listbox.ScrollIntoView(listbox.Items.GetItemAt(index));
            _currentSearchIndex = index;
            listbox.SelectedIndex = index;
        }

        /// <summary>
        /// Returns the text from 9 characters before the last "[INF] Service - Version:" marker to
        /// the end of the file. With no marker it returns an empty string, which shows as one empty
        /// row. A marker within the first 9 characters makes Substring throw, which falls into the
        /// same path as a read error. That path shows a dialog and returns the message as the
        /// content.
        /// </summary>
        private string GetLastInit(string filePath)
        {
            try
            {
                string searchString = "[INF] Service - Version:";
                string fileContent = File.ReadAllText(filePath);
                int lastIndex = fileContent.LastIndexOf(searchString);
                string linesFromLastIndex = "";

                if (lastIndex != -1)
                {
                    linesFromLastIndex = fileContent.Substring(lastIndex - 9);
                }
                return linesFromLastIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while reading the file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return "An error occurred while reading the file: " + ex.Message;
            }
        }

        /// <summary>
        /// Writes the lines as currently shown, one per line, and suggests the log's own file name.
        /// </summary>
        private void SaveLog(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = Path.GetFileName(_filePath);
            sfd.DefaultExt = ".log";
            if (sfd.ShowDialog() == true)
            {
                // Replaces the chosen file; a name typed without an extension gets ".log".
                File.WriteAllLines(sfd.FileName, LogLines);
                MessageBox.Show("File saved: " + sfd.FileName);
            }
        }

    }

    /// <summary>
    /// Expects the ListBoxItem itself as the value and reads the line text from its DataContext. A
    /// line containing "err" in any case stays red even when it also matches the search. The
    /// non-empty check keeps an empty search from colouring every row green.
    /// </summary>
    public class ErrorColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListBoxItem item = value as ListBoxItem;
            if (item == null)
                return DependencyProperty.UnsetValue;
            if (item.DataContext.ToString().ToLower().Contains("err"))
            {
                return Brushes.Red;
            }
            else if (item.DataContext.ToString().ToLower().Contains(LogReader.SearchBoxText.ToLower())
                && LogReader.SearchBoxText != "")
            {
                return Brushes.Green;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
