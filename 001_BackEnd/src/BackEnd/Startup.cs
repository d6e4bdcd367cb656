/*
 * Configures the web host. The constructor copies MySQL connection settings from configuration
 * into a DBConfig. ConfigureServices registers MVC, an open CORS policy, logging filters, options
 * bindings, repositories and JWT helpers as transient services, plus JWT bearer authentication and
 * sessions. Configure then builds the request pipeline, where order matters: sessions and static
 * files come before routing, CORS sits between routing and authentication, and authentication
 * precedes authorization so the bearer identity exists when policies run.
 */
using Backend.Jwt;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using NPOI.OpenXmlFormats.Dml.ChartDrawing;
using Repository.BackendRepository.Implement;
using Repository.BackendRepository.Interface;
using Repository.BaseRepository.Implement;
using Repository.BaseRepository.Interface;
using Repository.FrontendRepository.Implement;
using Repository.FrontendRepository.Interface;
using Repository.Helper;
using Repository.Models;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using static System.Net.WebRequestMethods;
using static System.Net.WebRequestMethods.File;

namespace Backend
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

            // Only the MySQL fields are filled here; MSSqlDBConfig is left as constructed. A
            // missing key leaves null, because GetValue<string> returns the default.
            dBConfig.MySqlDBConfig.Server = Configuration.GetValue<string>("DBConfig:MySqlDBConfig:Server");
            dBConfig.MySqlDBConfig.Port = Configuration.GetValue<string>("DBConfig:MySqlDBConfig:Port");
            dBConfig.MySqlDBConfig.Root = Configuration.GetValue<string>("DBConfig:MySqlDBConfig:Root");
            dBConfig.MySqlDBConfig.Password = Configuration.GetValue<string>("DBConfig:MySqlDBConfig:Password");
            dBConfig.MySqlDBConfig.Database = Configuration.GetValue<string>("DBConfig:MySqlDBConfig:Database");

        }

        /// <summary>
        /// Field initializers run before the constructor body, so both nested configs already exist
        /// when the constructor writes into MySqlDBConfig.
        /// </summary>
        public DBConfig dBConfig = new DBConfig() {
            MSSqlDBConfig = new MSSqlDBConfig(),
            MySqlDBConfig = new MySqlDBConfig()
        }; // Repository.Models

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews();
            // Named policy allowing every origin, header and method.
            services.AddCors(options =>
            {
                options.AddPolicy("CorsPolicy",
                    policy => policy
                        .AllowAnyOrigin()
                        .AllowAnyHeader()
                        .AllowAnyMethod());
            });

            services.AddLogging(builder =>
            {
                // Messages from Microsoft, System and NToastNotify categories below Warning are
                // dropped; other categories log to the console.
                builder.AddFilter("Microsoft", LogLevel.Warning)
                       .AddFilter("System", LogLevel.Warning)
                       .AddFilter("NToastNotify", LogLevel.Warning)
                       .AddConsole();
            });

            // Binds the DBConfig and ObixApiConfig sections for options injection. This is
            // separate from the dBConfig field filled in the constructor.
            services.Configure<DBConfig>(Configuration.GetSection("DBConfig"));
            services.Configure<Models.ObixApiConfig>(Configuration.GetSection("ObixApiConfig"));
            // Transient registrations create a new instance on every resolution, so no repository
            // instance is shared between consumers.
            services.AddTransient<IDatabaseHelper, DatabaseHelper>();

            services.AddTransient<IBackendRepository, BackendRepository>();
            services.AddTransient<IFrontendRepository, FrontendRepository>();
            services.AddTransient<IBaseRepository, BaseRepository>();
            services.AddTransient<IUserInfoRepository, UserInfoRepository>();
            services.AddTransient<IDeviceManageRepository, DeviceManageRepository>();
            services.AddTransient<IDeviceImportRepository, DeviceImportRepository>();
            services.AddTransient<INiagaraDataSynchronizeRepository, NiagaraDataSynchronizeRepository>();


            services.AddTransient<IJwtHelpers, JwtHelpers>();

            // "Bearer" is both the registered scheme and the default, so UseAuthentication tries
            // the JWT on every request.
            services.AddAuthentication("Bearer")
                .AddJwtBearer(options =>
                {
                    options.IncludeErrorDetails = true; // 有 token 驗證失敗的 response 時，可以帶有詳細錯誤訊息
                    // Tokens must name the issuer from JwtSettings:Issuer, carry an expiry and be
                    // within their lifetime, allowing the library's default five-minute clock
                    // skew. Audience is not checked. Signatures are verified with a symmetric key
                    // made from the UTF-8 bytes of JwtSettings:SignKey.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        NameClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", // Jwt由哪一個Claim來提供User.Name屬性，也可以於httpContext.User.Name取得
                        RoleClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role", // Jwt由哪一個Claim來提供User.IsInRole方法，也可以於httpContext.User.IsInRole取得

                        // token 中 issuer 驗證
                        ValidateIssuer = true, // 是否驗證 Issuer
                        ValidIssuer = Configuration.GetValue<string>("JwtSettings:Issuer"), // 發行人 issuer

                        // context 中 RequireExpirationTime 是 true (無關設定的時間是否為 null 都會檢查) 
                        RequireExpirationTime = true, // 是否驗證 token 是否過期
                        ValidateAudience = false, // 是否驗證 Audience  

                        // Token的有效期間必須是現在，且Jwt有使用Expires時，會使用此設定:true
                        ValidateLifetime = true, // 是否驗證 token 是否過期
                        ValidateIssuerSigningKey = true, // 是否驗證 數位簽章的安全密碼

                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration.GetValue<string>("JwtSettings:SignKey")))



                    };
                });

            // LoginExpireMinute is read as a double: 30 gives a 30-minute idle timeout, and a
            // missing key gives 0.
            double loginExpireMinute = Configuration.GetValue<double>("LoginExpireMinute");
            services.AddSession(options =>
            {
                options.IdleTimeout = TimeSpan.FromMinutes(loginExpireMinute); // 無運作花的時間後 Session 會消失(放入一個DateTime驗證時間)
            });
            
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            
            // Writes Information and above to files under Logs, with the {Date} placeholder filled
            // in by the file logger to give dated file names.
            loggerFactory.AddFile("Logs/log-{Date}.txt", Microsoft.Extensions.Logging.LogLevel.Information);

            // Development shows full exception pages. Other environments send errors to
            // /Home/Error and add HSTS headers.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }

            // Session middleware has to run before any endpoint that reads HttpContext.Session,
            // which here means the controllers reached through UseEndpoints.
            app.UseSession();//!!! must before User/////////////////
            app.UseHttpsRedirection();

            // Static files are served before routing and authentication, so they need no token.
            // Each static response gets Access-Control-Allow-Origin "*".
            app.UseStaticFiles(new StaticFileOptions
            {
                OnPrepareResponse = ctx =>
                {
                    ctx.Context.Response.Headers.Append("Access-Control-Allow-Origin", "*");
                }
            });
            // Routing picks the endpoint here so that CORS, authentication and authorization below
            // can see it. Right after this, the inbound claim-type map is cleared, so JWT claims
            // keep their raw names; tokens must therefore carry claims literally named with the
            // URIs set as NameClaimType and RoleClaimType.
            app.UseRouting();

            // Jwt不須是有Claim才驗證，改為任何進來的Request只要有通過名為"Bearer"這個登入時所指定的Scheme
            // 驗證是否攜帶有效的Jwt即可
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();

            // Every origin, header and method is allowed for routed requests. Because this comes
            // before authentication, CORS preflight requests are answered without a token.
            app.UseCors(x => x.AllowAnyMethod().AllowAnyHeader()
            .AllowAnyOrigin()); // allow any origin ///////////////


            app.UseAuthentication();

            // Authorization checks run against the identity that authentication just set.
            app.UseAuthorization();

            // Default route: "/" goes to Login/Index, and "/Home/Error" maps to the Home
            // controller's Error action with no id.
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=Login}/{action=Index}/{id?}");
            });
        }
    }
}
