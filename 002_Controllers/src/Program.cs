/*
 * Configures and starts the web host. It registers controllers, validation, logging, CORS,
 * services, repositories, handlers and a background scheduler, then builds the request pipeline
 * and runs it.
 */
using API;
using Application.Interfaces;
using Application.Managers;
using Application.Models;
using Application.Services;
using Domain.Common;
using FluentValidation;
using FluentValidation.AspNetCore;
using Infrastructure.Handlers;
using Infrastructure.Repositories;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddJsonOptions(options =>
{
    // Enums are written and read as their member names rather than as integers.
    options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
});
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();

builder.Host.UseSerilog((context, configuration)
    => configuration.ReadFrom.Configuration(context.Configuration));

builder.Services.AddFluentValidationAutoValidation();
builder.Services.AddFluentValidationClientsideAdapters();
// Registers every validator in the assembly that holds ValidReportValidator. Auto-validation then
// rejects invalid request bodies with a 400 before actions run.
builder.Services.AddValidatorsFromAssemblyContaining<ValidReportValidator>();

builder.Services.AddCors(p => p.AddPolicy("corsapp", builder =>
{
    builder.WithOrigins("*").AllowAnyMethod().AllowAnyHeader();
}));

builder.Services.AddTransient<MonitorManager>();
builder.Services.AddTransient<CollectorManager>();
builder.Services.AddTransient<NotificationManager>();
builder.Services.AddTransient<IMonitorService, MonitorService>();
builder.Services.AddTransient<IPerformanceService, PerformanceService>();
builder.Services.AddTransient<INotificationService, NotificationService>();
builder.Services.AddTransient<ICollectorService, CollectorService>();
builder.Services.AddTransient<ITestService, TestService>();
// Both collector type services share one interface. Resolving IEnumerable<ICollectorTypeService>
// yields both in this order, while a single resolution gets the last one registered.
builder.Services.AddTransient<ICollectorTypeService, SqlCollectorService>();
builder.Services.AddTransient<ICollectorTypeService, PowershellCollectorService>();

builder.Services.AddTransient<IDateTimeRuleCalculator, DateTimeRuleCalculator>();

builder.Services.AddTransient<IMonitorRepository, MonitorRepository>();
builder.Services.AddTransient<IPerformanceRepository, PerformanceRepository>();
builder.Services.AddTransient<INotificationRepository, NotificationRepository>();
builder.Services.AddTransient<ICollectorRepository, CollectorRepository>();
builder.Services.AddTransient<ISqlCollectorRepository, SqlCollectorRepository>();
// Adds one DbContextFactory singleton per child of ConnectionStrings, built from the entry's value
// and name. Two entries therefore give two registrations of the same type.
foreach (var connectionString in builder.Configuration.GetSection("ConnectionStrings").GetChildren())
    builder.Services.AddSingleton(new DbContextFactory(connectionString.Value, connectionString.Key));

builder.Services.AddTransient<IFileHandler, FileHandler>();
builder.Services.AddTransient<IPowershellHandler, PowershellHandler>();
builder.Services.AddTransient<IMailHandler, MailHandler>();
// If the Smtp section is absent, Get returns null and this registration throws, which stops
// startup.
builder.Services.AddSingleton(builder.Configuration.GetSection("Smtp").Get<SmtpConfig>()!);

// The Scheduler starts with the host and runs alongside request handling.
builder.Services.AddHostedService<Scheduler>();

var app = builder.Build();
app.UseSwagger();

app.UseSwaggerUI();

app.UseSerilogRequestLogging();

app.UseHttpsRedirection();

// CORS sits before authorization and endpoint mapping so that preflight requests get the policy
// headers.
app.UseCors("corsapp");

app.UseAuthorization();

app.MapControllers();

app.Run();
