using Microsoft.AspNetCore.Authentication.JwtBearer;
using TradingBot;
using TradingBot.Billing;
using TradingBot.Data;
using TradingBot.Exchange;
using TradingBot.Security;
using TradingBot.Trading;

// Values from a .env file in the working folder fill environment variables that are not set.
EnvFile.Load(Path.Combine(Directory.GetCurrentDirectory(), ".env"));

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
// The first non-empty setting is the only CORS origin. The trailing "/" is trimmed because browser
// origins never end with one.
var appUrl = (EnvFile.FirstNonEmpty(config["PUBLIC_APP_URL"], config["App:FrontendUrl"], config["EmailSettings:FrontendUrl"], config["FrontendUrl"])
              ?? "http://localhost:5173").TrimEnd('/');
// Built before Build so the same instance issues tokens and supplies validation parameters.
var jwt = new JwtTokenService(config["JWT_SECRET"] ?? "");

builder.Services.AddSingleton(new TradingDatabase(config["DATABASE_CONNECTION_STRING"] ?? ""));
builder.Services.AddSingleton(jwt);
builder.Services.AddSingleton(new SecretProtector(config["APP_DATA_PROTECTION_KEY"] ?? ""));
builder.Services.AddSingleton<AuthService>();
builder.Services.AddSingleton<EntitlementService>();
builder.Services.AddSingleton(_ => new MailSender(config));
builder.Services.AddSingleton(sp => new NowPaymentsBillingService(sp.GetRequiredService<TradingDatabase>(), config));
builder.Services.AddSingleton<BinanceTimeSync>();
builder.Services.AddSingleton<BinanceFuturesClient>();
builder.Services.AddSingleton<BotRuntimeState>();
builder.Services.AddSingleton<MarketDataHub>();
builder.Services.AddSingleton<PendingEntryStore>();
builder.Services.AddSingleton<LadderStateStore>();
builder.Services.AddSingleton<FillEventBus>();
builder.Services.AddSingleton<LiveTradeExecutor>();
builder.Services.AddHostedService<MarketWorker>();
builder.Services.AddHostedService<UserDataStreamManager>();

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = jwt.ValidationParameters);
builder.Services.AddAuthorization();
builder.Services.AddCors(options => options.AddDefaultPolicy(policy =>
    policy.WithOrigins(appUrl).AllowAnyHeader().AllowAnyMethod()));

var app = builder.Build();

// Runs after Build, so services exist, and before Run, so the schema and admin are in place before
// any request.
app.Services.GetRequiredService<TradingDatabase>().Initialize();
app.Services.GetRequiredService<AuthService>().EnsureAdminSeeded(config["ADMIN_EMAIL"] ?? "", config["ADMIN_PASSWORD"] ?? "");

// Authentication has to set the user before authorization checks it.
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

app.MapCommercial();
app.MapTrading();
app.MapAdminEndpoints();

app.Run();
