# The Git Shell's set-up, written by the program next to its packages (GitHubShellSetupHelper fills in
# the {{...}} values): the program's Git, Git LFS, the program itself and the developer tools go on the
# PATH, and posh-git is loaded when its package is there.
$root = Split-Path -Parent $MyInvocation.MyCommand.Path
$appPath = {{app_path}}

$env:github_shell = $true
$env:github_git = Join-Path $root "{{pgit_path}}"
$env:github_posh_git = Join-Path $root "{{posh_git_path}}"
$env:PLINK_PROTOCOL = "ssh"
if (-not $env:HOME) { $env:HOME = $env:USERPROFILE }

$env:Path = "$env:github_git\cmd;$env:github_git\usr\bin;{{gitlfs_path}};$appPath;$env:Path{{developer_paths}}"

$poshGitProfile = Join-Path $env:github_posh_git "profile.example.ps1"
if (Test-Path $poshGitProfile) { . $poshGitProfile }
