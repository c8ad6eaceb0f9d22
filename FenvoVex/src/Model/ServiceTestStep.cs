using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

/// <summary>
/// A row of the service test screen, for the hub or one appliance. Result is a
/// <see cref="Common.Constants.TestResult"/> number (0 waiting, 1 passed, 2 failed) and is updated
/// while the row is shown.
/// </summary>
public class ServiceTestStep : ValidatableBase
{
    public string Id { get; set; }

    public string Title { get; set; }

    public string Subtitle { get; set; }

    public string Icon { get; set; }

    public bool IsHub { get; set; }

    private int _result;
    public int Result
    {
        get => _result;
        set => SetProperty(ref _result, value);
    }
}
