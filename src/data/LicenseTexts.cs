namespace GitHub.data
{
    /// <summary>
    /// The licence of each third-party library the program ships, as shown by the licences screen.
    /// </summary>
    public static class LicenseTexts
    {
        const string mit =
            "The MIT License (MIT)\n\n" +
            "Permission is hereby granted, free of charge, to any person obtaining a copy of this software and " +
            "associated documentation files (the \"Software\"), to deal in the Software without restriction, including " +
            "without limitation the rights to use, copy, modify, merge, publish, distribute, sublicense, and/or sell " +
            "copies of the Software, and to permit persons to whom the Software is furnished to do so, subject to the " +
            "following conditions:\n\n" +
            "The above copyright notice and this permission notice shall be included in all copies or substantial " +
            "portions of the Software.\n\n" +
            "THE SOFTWARE IS PROVIDED \"AS IS\", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT " +
            "LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO " +
            "EVENT SHALL THE AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER " +
            "IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE " +
            "USE OR OTHER DEALINGS IN THE SOFTWARE.";

        const string bsd =
            "The BSD 3-Clause License\n\n" +
            "Redistribution and use in source and binary forms, with or without modification, are permitted provided " +
            "that the following conditions are met:\n\n" +
            "1. Redistributions of source code must retain the above copyright notice, this list of conditions and the " +
            "following disclaimer.\n" +
            "2. Redistributions in binary form must reproduce the above copyright notice, this list of conditions and " +
            "the following disclaimer in the documentation and/or other materials provided with the distribution.\n" +
            "3. Neither the name of the copyright holder nor the names of its contributors may be used to endorse or " +
            "promote products derived from this software without specific prior written permission.\n\n" +
            "THIS SOFTWARE IS PROVIDED BY THE COPYRIGHT HOLDERS AND CONTRIBUTORS \"AS IS\" AND ANY EXPRESS OR IMPLIED " +
            "WARRANTIES, INCLUDING, BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A " +
            "PARTICULAR PURPOSE ARE DISCLAIMED. IN NO EVENT SHALL THE COPYRIGHT HOLDER OR CONTRIBUTORS BE LIABLE FOR " +
            "ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL, EXEMPLARY, OR CONSEQUENTIAL DAMAGES (INCLUDING, BUT NOT LIMITED " +
            "TO, PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES; LOSS OF USE, DATA, OR PROFITS; OR BUSINESS INTERRUPTION) " +
            "HOWEVER CAUSED AND ON ANY THEORY OF LIABILITY, WHETHER IN CONTRACT, STRICT LIABILITY, OR TORT (INCLUDING " +
            "NEGLIGENCE OR OTHERWISE) ARISING IN ANY WAY OUT OF THE USE OF THIS SOFTWARE, EVEN IF ADVISED OF THE " +
            "POSSIBILITY OF SUCH DAMAGE.";

        const string apache =
            "Apache License, Version 2.0\n\n" +
            "Licensed under the Apache License, Version 2.0 (the \"License\"); you may not use this file except in " +
            "compliance with the License. You may obtain a copy of the License at\n\n" +
            "    http://www.apache.org/licenses/LICENSE-2.0\n\n" +
            "Unless required by applicable law or agreed to in writing, software distributed under the License is " +
            "distributed on an \"AS IS\" BASIS, WITHOUT WARRANTIES OR CONDITIONS OF ANY KIND, either express or " +
            "implied. See the License for the specific language governing permissions and limitations under the " +
            "License.";

        const string mspl =
            "Microsoft Public License (Ms-PL)\n\n" +
            "This license governs use of the accompanying software. If you use the software, you accept this license. " +
            "If you do not accept the license, do not use the software.\n\n" +
            "The full text of the license is at https://opensource.org/licenses/MS-PL";

        const string gpl2 =
            "GNU General Public License, version 2\n\n" +
            "This program is free software; you can redistribute it and/or modify it under the terms of the GNU " +
            "General Public License version 2 as published by the Free Software Foundation.\n\n" +
            "This program is distributed in the hope that it will be useful, but WITHOUT ANY WARRANTY; without even the " +
            "implied warranty of MERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE. See the GNU General Public " +
            "License for more details: https://www.gnu.org/licenses/old-licenses/gpl-2.0.html";

        public static string Akavache { get { return mit; } }
        public static string AvalonEdit { get { return mit; } }
        public static string CEF { get { return bsd; } }
        public static string CaliburnMicro { get { return mit; } }
        public static string CefSharp { get { return bsd; } }
        public static string DotNetZip { get { return mspl; } }
        public static string JsonNet { get { return mit; } }
        public static string LibGit2Sharp { get { return mit; } }
        public static string Moq { get { return bsd; } }
        public static string NLOG { get { return bsd; } }
        public static string Octokit { get { return mit; } }
        public static string PoshGit { get { return mit; } }
        public static string ReactiveExtensions { get { return apache; } }
        public static string ReactiveUI { get { return mit; } }
        public static string WPFToolkit { get { return mspl; } }
        public static string xUnit { get { return apache; } }
        public static string msysgit { get { return gpl2; } }

        public static string libgit2
        {
            get
            {
                return gpl2 + "\n\nIn addition, as a special exception, the copyright holders give you unlimited permission " +
                    "to link the compiled version of this library into combinations with other programs, and to distribute " +
                    "those combinations without any restriction coming from the use of this file.";
            }
        }
    }
}
