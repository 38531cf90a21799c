# Stand-in environment, to be sourced: Mono's registry and the stand-ins' state folder (drives,
# cartridges, pipes, logs) both live in stubs/state, which git ignores.
LTFS_STUBS=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export MONO_REGISTRY_PATH="$LTFS_STUBS/state/registry"
export LTFS_STANDIN_DIR="$LTFS_STUBS/state"
