/*
 * Starts OpenLDAP's slapd once for the whole test class, through IClassFixture, and runs
 * GetServerNameFromADAttribute against it with DomainName set to the loopback address and its
 * port. Slapd loads users.ldif with slapadd first, then picks a free loopback port and starts
 * slapd on it. Exec waits for slapd to exit with 0, so the server keeps running in the background
 * and is found again through its pid file. Each test checks the printed server name or the exit
 * code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace dravovio.Tests
{
    /// <summary>
    /// OpenLDAP's slapd on a loopback port, standing in for Active Directory, with the users of
    /// ldap/users.ldif.
    /// </summary>
    public sealed class Slapd : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "slapd-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        static void Exec(string program, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, program + " " + arguments);
            }
        }

        public Slapd()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ldap");
            string conf = Path.Combine(dir, "slapd.conf");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(data, "evrotro.schema"), Path.Combine(dir, "evrotro.schema"));
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(data, "slapd.conf")).Replace("@DIR@", dir));
            // slapadd runs on the same config before any server is started, so the users are in
            // place when slapd begins answering.
            Exec("slapadd", "-f " + conf + " -l " + Path.Combine(data, "users.ldif"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Binding port 0 lets the system choose a free port. The listener is then stopped so
            // that slapd can bind the same port.
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Exec("slapd", "-f " + conf + " -h ldap://127.0.0.1:" + Port + "/");
            // Waits at most 50 times 100 ms, five seconds, for slapd to write its pid file.
            // Dispose reads the process ID from that file.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "slapd.pid")); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(dir, "slapd.pid")).Trim())).Kill();
            Thread.Sleep(200);
            Directory.Delete(dir, true);
        }
    }

    public class DirectoryTests : Harness, IClassFixture<Slapd>
    {
        readonly Slapd slapd;

        public DirectoryTests(Slapd slapd) { this.slapd = slapd; }

        string Lookup(int exit, string user, string password = null)
        {
            return Run(exit, "GetServerNameFromADAttribute", Input(new { UserName = user, DomainName = "127.0.0.1:" + slapd.Port, Password = password }));
        }

        [Fact]
        public void ServerNameIsTheUsersEvroTroServer()
        {
            Assert.Equal("conf1.evrotro.test", Lookup(0, "ann"));
            Assert.Equal("", Lookup(0, "bob"));
            Assert.Equal("", Lookup(0, "carl"));
        }

        [Fact]
        public void AStarInTheUserNameFindsNobody()
        {
            // ann would match the pattern a*, so an empty result shows the star is not taken as a
            // wildcard in the search.
            Assert.Equal("", Lookup(0, "a*"));
        }

        [Fact]
        public void AUserTheServerCantBindAsFails()
        {
            Lookup(1, "nobody", "secret");
        }
    }
}
