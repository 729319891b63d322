using MESF.Core.API.Services;

var builder = WebApplication.CreateBuilder(args);
// The controllers read a missing query value (title, ids) as empty, so it is not a required one.
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddSingleton<IExecutionService>(services =>
    new ExecutionService(services.GetRequiredService<IConfiguration>().GetConnectionString("MES")!));

var app = builder.Build();
app.MapControllers();
app.Run();
