namespace QuadaNex.Client.Wpf.ViewModels;

// System
using System.Collections.ObjectModel;

// QuadaNex
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>
/// An employee picker that suggests the active employees matching the text typed, after a
/// short delay that lets the typing settle.
/// </summary>
public sealed class EmployeePickerViewModel : ObservableBase
{
    #region Constants

    /// <summary>The number of suggestions offered while a name is typed.</summary>
    public const int SuggestionCount = 12;

    /// <summary>
    /// Lets a burst of keystrokes settle into a single search; OpenAsync passes zero instead to
    /// search at once.
    /// </summary>
    private const int DelayMilliseconds = 250;

    #endregion

    #region Fields

    private readonly IEmployeeService _service;

    /// <summary>
    /// The source of the search in flight, cancelled when the next one starts so that only the
    /// latest text fills the suggestions.
    /// </summary>
    private CancellationTokenSource? _search;
    private Guid? _selectedId;
    private bool _isOpen;
    /// <summary>
    /// Raised while the text is set from a chosen employee, so that writing it back neither clears
    /// the choice nor starts a search.
    /// </summary>
    private bool _choosing;
    private string _text = string.Empty;

    #endregion

    #region Properties

    /// <summary>The employees currently matching the text typed.</summary>
    public ObservableCollection<EmployeeSummaryDto> Suggestions { get; } = [];

    /// <summary>
    /// The employee chosen, <c>null</c> as soon as the text is edited again.
    /// </summary>
    public Guid? SelectedId
    {
        get => this._selectedId;
        private set => this.Set(ref this._selectedId, value);
    }

    /// <summary>The text typed; editing it clears the choice and starts a new search.</summary>
    public string Text
    {
        get => this._text;
        set
        {
            // Set returning false means the text did not change, so retyping the same text neither
            // clears the choice nor searches again.
            if (!this.Set(ref this._text, value ?? string.Empty) || this._choosing)
            {
                return;
            }

            this.SelectedId = null;

            // Not awaited: the search runs on while typing goes on, and its own catch keeps
            // failures from escaping.
            this.SearchAsync(this._text, DelayMilliseconds);
        }
    }

    /// <summary>
    /// <c>true</c> while the suggestions are unfolded.
    /// </summary>
    public bool IsOpen
    {
        get => this._isOpen;
        set => this.Set(ref this._isOpen, value);
    }

    #endregion

    #region Position

    /// <summary>
    /// Shows the employee already chosen, looking up its name when it is not given.
    /// </summary>
    public EmployeePickerViewModel(IEmployeeService service, Guid? selectedId = null, string? selectedName = null)
    {
        this._service = service;
        this._selectedId = selectedId;

        if (selectedId is not null && !string.IsNullOrWhiteSpace(selectedName))
        {
            this._text = selectedName;
            return;
        }

        if (selectedId is not null)
        {
            // Not awaited, since a constructor cannot wait; the text stays empty until the name
            // arrives, and stays so when the employee is not found.
            this.ResolveAsync(selectedId.Value);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Searches at once for the text typed, unless an employee is already chosen.
    /// </summary>
    public Task OpenAsync() => this.SelectedId is not null ? Task.CompletedTask : this.SearchAsync(this.Text, 0);

    /// <summary>
    /// Chooses one of the suggested employees. Setting <see cref="Text"/> back would
    /// otherwise search for its own choice.
    /// </summary>
    public void Choose(EmployeeSummaryDto employee)
    {
        this._choosing = true;

        try
        {
            this.SelectedId = employee.Id;
            this.Text = $"{employee.FullName} ({employee.Number})";
            this.IsOpen = false;
        }
        finally
        {
            // Cleared in finally so that a failing change notification cannot leave later typing
            // ignored.
            this._choosing = false;
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Looks for the employees matching the text typed, after a delay that lets the typing
    /// settle; a new search cancels the one still in flight.
    /// </summary>
    private async Task SearchAsync(string? text, int delay)
    {
        this._search?.Cancel();

        var source = this._search = new CancellationTokenSource();

        try
        {
            if (delay > 0)
            {
                await Task.Delay(delay, source.Token);
            }

            // Blank text is sent as null, and only the first SuggestionCount matches are asked
            // for.
            var page = await this._service.GetEmployeesPageAsync(string.IsNullOrWhiteSpace(text) ? null : text.Trim(), true, 0, SuggestionCount, null, source.Token);

            // A newer search may have started during the call; its results win, so these are
            // dropped.
            if (source.IsCancellationRequested)
            {
                return;
            }

            this.Suggestions.Clear();

            foreach (var employee in page.Items)
            {
                this.Suggestions.Add(employee);
            }

            this.IsOpen = this.Suggestions.Count > 0;
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            this.Suggestions.Clear();
            this.IsOpen = false;
        }
    }

    /// <summary>Shows the name and number of the employee chosen, whose name is not known yet.</summary>
    private async Task ResolveAsync(Guid id)
    {
        try
        {
            var employee = await this._service.GetEmployeeAsync(id);

            if (employee is not null)
            {
                // Raised only once the employee is found; the finally clears it whatever happens.
                this._choosing = true;
                this.Text = $"{employee.FullName} ({employee.Number})";
            }
        }
        catch (Exception) { }
        finally
        {
            this._choosing = false;
        }
    }

    #endregion
}
