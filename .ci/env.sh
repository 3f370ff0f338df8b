# Environment for the tests and the host under Mono (source it): SQLite's loader needs libdl.so,
# and Mono's WinForms must not load GTK 2 beside Eto's GTK 3.
_ci_dir="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mkdir -p "$_ci_dir/lib"
ln -sf "/usr/lib/$(uname -m)-linux-gnu/libdl.so.2" "$_ci_dir/lib/libdl.so"
export LD_LIBRARY_PATH="$_ci_dir/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export DESKTOP_SESSION=kde
export FONTCONFIG_FILE="$_ci_dir/fonts.conf"
