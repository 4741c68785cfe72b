/// <summary>
/// Callback signature for handlers that receive an updated config object.
/// </summary>
public delegate void ConfigUpdateHandler(YandexAppMetricaConfig config);
