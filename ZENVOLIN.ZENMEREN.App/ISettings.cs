namespace ZENVOLIN.ZENMEREN.App;

/// <summary>
/// Named string values kept between runs: the user, the stored refresh token, the chosen camera.
/// </summary>
internal interface ISettings
{
    void SetValue(string name, string value);

    string GetValue(string name);
}
